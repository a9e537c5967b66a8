using System;
using System.Collections;
using System.Windows.Forms;
using System.Web.Mail;
using System.Text;

namespace Trading
{
/// <summary>
/// A distribution list of recipients who are notified by email of
/// portfolio recommendations, along with the days and time of day
/// at which notifications are sent.
/// </summary>
[Serializable]
public class Distribution
{
	private ArrayList m_recipients = new ArrayList();
	private ArrayList m_daysOfWeek = new ArrayList();
	/// <summary>
	/// Time of day for notifications, counted in minutes from midnight; 570 means 9:30.
	/// </summary>
	private int m_minutesPastMidnight = 0;
	private bool m_enabled = false;

	public Distribution()
	{
	}

	public ArrayList Recipients
	{
		get {return m_recipients;}
		set {m_recipients=value;}
	}
	public ArrayList DaysOfWeek
	{
		get {return m_daysOfWeek;}
		set {m_daysOfWeek=value;}
	}
	public bool Enabled
	{
		get {return m_enabled;}
		set {m_enabled=value;}
	}
	public int MinutesPastMidnight
	{
		get {return m_minutesPastMidnight;}
		set {m_minutesPastMidnight=value;}
	}

	/// <summary>
	/// Sends an email notifying the recipients of the message
	/// </summary>
	/// <param name="messageBody">The text of the email message</param>
	public void NotifyRecipients(string messageBody, string smtpServer)
	{
		// create new message and set its properties
		MailMessage newMessage;
		// Each recipient gets a separate message, so no recipient sees the other addresses.
		foreach(string recipient in m_recipients)
		{
			// A failed send is reported and the next recipient is still tried.
			try
			{
				newMessage = new MailMessage();

				newMessage.To = recipient;
				newMessage.From = "search.coordinator@notifier.example";
				newMessage.Body = messageBody;
				newMessage.Subject = "Portfolio Recommendations";

				newMessage.BodyEncoding = System.Text.Encoding.ASCII;
				newMessage.BodyFormat = MailFormat.Text;

				// SmtpMail.SmtpServer is static and applies to every send in the process, so it is
				// set again right before each send.
				SmtpMail.SmtpServer = smtpServer;
				SmtpMail.Send(newMessage);
			}
			catch (Exception except)
			{
				MessageBox.Show("Unable to send email message: " + except.ToString());
			}
		}
	}
	public void NotifyRecipientsHtml(string htmlMessage, string smtpServer,
		ArrayList attachments)
	{
		// create new message and set its properties
		MailMessage newMessage;
		foreach(string recipient in m_recipients)
		{
			try
			{
				newMessage = new MailMessage();

				newMessage.To = recipient;
				newMessage.From = "search.coordinator@notifier.example";
				newMessage.Body = htmlMessage;
				newMessage.Subject = "Portfolio Recommendations";

				newMessage.BodyEncoding = System.Text.Encoding.ASCII;
				newMessage.BodyFormat = MailFormat.Html;

				// add any attachments
				foreach(MailAttachment attachment in attachments)
				{
					newMessage.Attachments.Add(attachment);
				}

				SmtpMail.SmtpServer = smtpServer;
				SmtpMail.Send(newMessage);
			}
			catch (Exception except)
			{
				MessageBox.Show("Unable to send email message: " + except.ToString());
			}
		}
	}
}
}
