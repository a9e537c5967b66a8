using System;
using System.Collections;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace MarketUpdater.Controls
{
	/// <summary>
	/// This control takes care of test configurations 
	/// and executes them on a thread
	/// </summary>
	public class TestQueueControl : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.ProgressBar m_progressBar;
		private System.Windows.Forms.Button m_stopButton;
		private System.Windows.Forms.Button m_pauseResumeButton;
		private System.ComponentModel.Container components = null;
		public ProcessDataDelegate m_processDataDelegate;
		private Thread m_thread = null;
		private QueueWorkerThreadHandler m_myWorkerThreadHandler = null;
		private Queue m_testQueue = new Queue();

		public TestQueueControl()
		{
			InitializeComponent();
			// establish the delegate at the time of instantiation
			this.m_processDataDelegate = new ProcessDataDelegate(ProcessDataHandler);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			if (null != m_thread) 
			{
				Cursor.Current = Cursors.WaitCursor;
				// stop the thread
				m_myWorkerThreadHandler.KeepWorking = false;
				// Waits up to ten seconds for the loop to see the cleared flag and return.
				m_thread.Join(10000);
				// just in case it doesn't stop the first time, abort it
				m_thread.Abort();
				Cursor.Current = Cursors.Default;
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.m_progressBar = new System.Windows.Forms.ProgressBar();
			this.m_stopButton = new System.Windows.Forms.Button();
			this.m_pauseResumeButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// m_progressBar
			// 
			this.m_progressBar.Dock = System.Windows.Forms.DockStyle.Top;
			this.m_progressBar.Location = new System.Drawing.Point(0, 0);
			this.m_progressBar.Name = "m_progressBar";
			this.m_progressBar.Size = new System.Drawing.Size(288, 23);
			this.m_progressBar.TabIndex = 0;
			// 
			// m_stopButton
			// 
			this.m_stopButton.Location = new System.Drawing.Point(0, 24);
			this.m_stopButton.Name = "m_stopButton";
			this.m_stopButton.Size = new System.Drawing.Size(72, 24);
			this.m_stopButton.TabIndex = 1;
			this.m_stopButton.Text = "Stop";
			this.m_stopButton.Click += new System.EventHandler(this.m_stopButton_Click);
			this.m_stopButton.Enabled = false;
			// 
			// m_pauseResumeButton
			// 
			this.m_pauseResumeButton.Location = new System.Drawing.Point(72, 24);
			this.m_pauseResumeButton.Name = "m_pauseResumeButton";
			this.m_pauseResumeButton.Size = new System.Drawing.Size(72, 24);
			this.m_pauseResumeButton.TabIndex = 2;
			this.m_pauseResumeButton.Text = "Pause";
			this.m_pauseResumeButton.Click += new System.EventHandler(this.m_pauseResumeButton_Click);
			this.m_pauseResumeButton.Enabled = false;
			// 
			// TestQueueControl
			// 
			this.Controls.Add(this.m_pauseResumeButton);
			this.Controls.Add(this.m_stopButton);
			this.Controls.Add(this.m_progressBar);
			this.Name = "TestQueueControl";
			this.Size = new System.Drawing.Size(288, 48);
			this.ResumeLayout(false);
		
		}
		#endregion
		public void Clear()
		{
			lock (m_testQueue)
			{
				// and clear out the queue entirely
				m_testQueue.Clear();
			}
		}

		/// <summary>
		/// This is the method actually called by the worker thread to execute the work.
		/// It dequeues and executes one test at a time.
		/// This really does the work that you want to do on the thread
		/// </summary>
		private bool ProcessDataHandler()
		{
			bool bRetVal = true;
			lock (m_testQueue)
			{
				// process the next piece of work if there is any
				if (m_testQueue.Count > 0 && m_myWorkerThreadHandler.KeepWorking) 
				{
					// The lock stays held while the action runs, so StartProcessing, Clear and
					// Stop wait on the UI thread until the current action finishes.
					ITestAction action = (ITestAction)m_testQueue.Dequeue();
					BeginInvoke(new ShowDescriptionDelegate(ShowDescription), new object[] { action.GetDescription() });
					action.Execute();
					BeginInvoke(new MethodInvoker(ShowProgress));
				} 
				if (m_testQueue.Count == 0) 
				{
					// False means the queue is empty.
					bRetVal = false;
				}
			}
			return bRetVal; // false when nothing is left to do
		}

		/// <summary>
		/// The worker thread posts what it shows to the control's thread: under Mono a control
		/// that two threads paint at once throws.
		/// </summary>
		private delegate void ShowDescriptionDelegate(string description);

		private void ShowDescription(string description)
		{
			MainForm.StatusBar.Text = description;
		}

		/// <summary>
		/// Shows how much of the queue is done, as it stands when this runs.
		/// </summary>
		private void ShowProgress()
		{
			// Actions added mid-run can push the count above Maximum. Raising Maximum
			// keeps Value from going negative, which the ProgressBar rejects with an
			// exception.
			if (m_testQueue.Count > m_progressBar.Maximum) 
			{
				m_progressBar.Maximum = m_testQueue.Count;
			}
			// Progress counts finished actions. For example, with Maximum 5 and 4 left
			// after this dequeue, Value becomes 1.
			m_progressBar.Value = m_progressBar.Maximum - m_testQueue.Count;
			// repaint the progress bar
			m_progressBar.Refresh();
			if (m_testQueue.Count == 0) 
			{
				m_progressBar.Value = 0;
				// hide the progress bar
				m_progressBar.Visible = false;
				MainForm.StatusBar.Text = "Ready";
				m_stopButton.Enabled = false;
				m_pauseResumeButton.Enabled = false;
			}
		}

		public void StartProcessing(Queue testQueue)
		{
			lock (m_testQueue) 
			{
				// push each test on the queue
				while(testQueue.Count > 0) 
				{
					// This drains the caller's queue, so it is empty afterwards.
					m_testQueue.Enqueue(testQueue.Dequeue());
				}
			}
			// Actions that queue more run on the worker thread, which posts the display.
			if (InvokeRequired)
			{
				BeginInvoke(new MethodInvoker(ShowStart));
			}
			else
			{
				ShowStart();
			}
			this.StartThread();
		}

		private void ShowStart()
		{
			m_progressBar.Minimum = 0;
			// Maximum counts every queued action, including ones left over from an earlier run.
			m_progressBar.Maximum = m_testQueue.Count;
			m_progressBar.Value = 0;
			m_progressBar.Visible = true;
			m_pauseResumeButton.Text = "Pause";
			m_stopButton.Enabled = true;
			m_pauseResumeButton.Enabled = true;
		}

		private void StartThread() 
		{
			// if the thread doesn't exist or isn't running
			if (null == m_thread || ThreadState.Stopped == m_thread.ThreadState) 
			{
				if (null == m_myWorkerThreadHandler)
				{
					// create the handler
					m_myWorkerThreadHandler = new QueueWorkerThreadHandler();
					// The handler is created once and reused by every later thread.
					m_myWorkerThreadHandler.TestQueueControl = this;
				}
				// signal the worker thread to begin
				m_myWorkerThreadHandler.KeepWorking = true;
				// setup the thread
				ThreadStart myThreadStarter = new ThreadStart(m_myWorkerThreadHandler.HandleThread);
				m_thread = new Thread(myThreadStarter);
				// low priority thread
				m_thread.Priority = ThreadPriority.Lowest;
				m_thread.Start();
			}
		}

		/// <summary>
		/// Stop button 
		/// </summary>
		private void m_stopButton_Click(object sender, System.EventArgs e)
		{
			// stop working
			m_myWorkerThreadHandler.KeepWorking = false;
			// reset progress
			m_stopButton.Enabled = false;
			m_pauseResumeButton.Enabled = false;
			m_progressBar.Value = 0;
			m_progressBar.Maximum = 100;
			// hide the progress bar
			m_progressBar.Visible = false;
			m_progressBar.Refresh();
			MainForm.StatusBar.Text = "Ready";
			// and mark everything as stopped.
			lock (m_testQueue) 
			{
				// mark everything as stopped.
				m_testQueue.Clear();
			}
		}

		/// <summary>
		/// Pausing clears KeepWorking, so the worker loop exits after its current pass. Resuming
		/// sets the flag again and starts a new thread.
		/// </summary>
		private void m_pauseResumeButton_Click(object sender, System.EventArgs e)
		{
			if (null != m_myWorkerThreadHandler) 
			{
				// toggle the running state
				m_myWorkerThreadHandler.KeepWorking = !m_myWorkerThreadHandler.KeepWorking;
				// change the title of the button 
				m_pauseResumeButton.Text = (m_myWorkerThreadHandler.KeepWorking ? "Pause" : "Resume");
			}
			if (m_myWorkerThreadHandler.KeepWorking) 
			{
				this.StartThread();
			}
			MainForm.StatusBar.Text = m_myWorkerThreadHandler.KeepWorking ? "Resumed" : "Paused";
		}

	}

	/// <summary>
	/// manages a thread that just calls the control's process delegate everytime the 
	/// thread wakes up.
	/// </summary>
	internal class QueueWorkerThreadHandler 
	{
		private bool m_keepWorking = true;
		private TestQueueControl m_testQueueControl;
		public bool KeepWorking 
		{
			get { return m_keepWorking; }
			set { m_keepWorking = value; }
		}

		public TestQueueControl TestQueueControl 
		{ 
			set { m_testQueueControl = value; }
		}

		/// <summary>
		/// Thread handling:
		/// While the flag is set to keep working,
		/// invoke the control's delegate to process the queued tests
		/// </summary>
		public void HandleThread()
		{
			// The flag is only read between passes, so an action that is running always completes.
			while(m_keepWorking) 
			{
				// just invoking the delegate, but you could queue the work up
				// here instead.
				m_testQueueControl.m_processDataDelegate();
				// sleep a hundredth of a second                
				Thread.Sleep(10);                
			}
		}
	}
}
