/*
 * Sends mail through one shared SMTP client that is built from mail settings. Init creates the
 * static client once, Send does nothing until Init has run, and every send runs under the same
 * lock.
 */
using System;
using System.IO;

namespace IModule
{
	/// <summary>
	/// Description of MailSend.
	/// </summary>
	public sealed class MailSend
	{
		/// <summary>
		/// volatile so that a thread reading it outside the lock in Init or Send sees a fully
		/// published client.
		/// </summary>
		private static volatile System.Net.Mail.SmtpClient instance;
		private static object syncRoot = new Object();
		private System.Net.Mail.SmtpClient smtpclient;
		
		private MailSend()
		{
		}
		
		public MailSend(MailSettings ms) {
			this.smtpclient = new System.Net.Mail.SmtpClient(ms.Host,ms.Port);
			this.smtpclient.Timeout=ms.Timeout;
			this.smtpclient.EnableSsl=ms.EnableSSL;
			this.smtpclient.Credentials=new System.Net.NetworkCredential(ms.Username,ms.DecryptPass);
		}
		
		public static void Init(MailSettings ms) {
			// The outer check skips the lock once the client exists, and the inner check keeps two
			// racing callers from each creating one. Later calls with other settings are ignored.
			if (instance == null) {
	            lock (syncRoot) {
					if (instance == null) {
						instance = new System.Net.Mail.SmtpClient(ms.Host,ms.Port);
						instance.Timeout=ms.Timeout;
						instance.EnableSsl=ms.EnableSSL;
						instance.Credentials=new System.Net.NetworkCredential(ms.Username,ms.DecryptPass);
					}
	            }
			}
		}
		
		public static void Send(string from, string to, string subject,string attachfile,string format,params object[] param) {
			if (instance != null) {
	            lock (syncRoot) {
					System.Net.Mail.MailMessage msg = new System.Net.Mail.MailMessage();
					try {
						msg.From = new System.Net.Mail.MailAddress(from,from);
						// Recipients are separated by semicolons: "a;b" gives two entries, and
						// each address also serves as its own display name.
						string[] ArrayMailto = to.Split(new char[]{';'});
		                foreach (string t in ArrayMailto) {
			               msg.To.Add(new System.Net.Mail.MailAddress(t, t));
			            }
						msg.Subject = subject;
						msg.Body = string.Format(format,param);
						// The file is attached only when the path is non-empty and the file
						// exists; otherwise the mail is sent without an attachment.
						if (!string.IsNullOrEmpty(attachfile) && System.IO.File.Exists(attachfile)) {
							msg.Attachments.Add(new System.Net.Mail.Attachment(attachfile));
						}
						instance.Send(msg);
						msg.Dispose();
	           		}
					finally {
						if (msg != null) ((IDisposable)msg).Dispose();
					}
				}
			}
		}
	}
}
