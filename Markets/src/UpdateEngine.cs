/*
 * Keeps a static list of DataStream objects and, on a timer started by the type initializer,
 * updates each stream whose expiration has passed, then resets its expiration. Stopping the timer
 * and locking on it keep passes from overlapping. Add and remove take the same list lock as a
 * pass, so they wait for it to finish.
 */
using System;
using System.Threading;
using System.Collections;

namespace Markets
{
	/// <summary>
	/// UpdateEngine supports keeping DataStream objects regularly refreshed.  The engine only takes
	///  care of updating the streams that have been added to it.
	/// </summary>
	public class UpdateEngine
	{
		static private ArrayList m_dataStreams;
		static private Timer     m_timer;
		static private int       m_updateRate;

		static UpdateEngine()
		{
			m_dataStreams = new ArrayList();
			// The period is in milliseconds, so the first pass fires one second after the type is
			// first used.
			m_updateRate = 1000;
			TimerCallback callback = new TimerCallback(UpdateInformation);
			m_timer = new Timer(callback, null, m_updateRate, m_updateRate);
		}

		static private void UpdateInformation(Object argument)
		{			
			lock(m_timer)
			{
				// Stops further callbacks while a slow pass runs.
				m_timer.Change(Timeout.Infinite, Timeout.Infinite);		
								
				ArrayList dataStreams;

				lock (m_dataStreams.SyncRoot)
				{
					dataStreams = ArrayList.Synchronized(m_dataStreams);

					foreach(DataStream stream in dataStreams)
					{
						// A stream is updated only once its Expiration is earlier than local
						// DateTime.Now.
						if (stream.Expiration.CompareTo(DateTime.Now) < 0)
						{
							stream.UpdateData();
							stream.ResetExpiration();
						}
					}
				}

				// The timer restarts with a full interval, so the next pass begins 1000 ms after
				// this one ends.
				m_timer.Change(m_updateRate, m_updateRate);
			}
		}

		static public void AddDataStream(DataStream newStream)
		{
			ArrayList dataStreams;

			lock (m_dataStreams.SyncRoot)
			{
				dataStreams = ArrayList.Synchronized(m_dataStreams);

				dataStreams.Add(newStream);	
			}
		}

		static public void RemoveDataStream(DataStream newStream)
		{
			ArrayList dataStreams;

			lock (m_dataStreams.SyncRoot)
			{
				dataStreams = ArrayList.Synchronized(m_dataStreams);

				dataStreams.Remove(newStream);	
			}		
		}
	}
}
