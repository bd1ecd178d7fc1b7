/*
 * Serves a small HTML status page over HTTP on localhost. Start finds the first port above 1024
 * where an HttpListener can start, keeps that prefix in Url and arms an asynchronous accept. Each
 * callback re-arms the accept and passes the request to TaskExecution. Paths under /PBACK/admin/
 * get a page of per-family job counts from the Mediator and the queued jobs from the JobSpooler,
 * and any other path gets a 404. SetSpooler must run before the first admin request, because
 * building the page reads both objects.
 */
using System;
using System.Net;
using System.Text;

using System.Collections.Generic;
using IModule;


namespace belnoria.LV.PBACKConsole
{
	public class HTTP
	{
		/// <summary>
		/// Both are set only by SetSpooler and are read on listener callback threads when an admin
		/// page is built.
		/// </summary>
		private JobSpooler spool;
		private Mediator family;
		
		private HttpListener listener;
		private int port;
      private string url;
		public string Url {
			get {return url;}
		}
			
		public HTTP()
		{
		}
		
		public void SetSpooler(JobSpooler spl, Mediator fam)
		
		{
			spool = spl;
			family = fam;
		}
		
		public void Start(Object obj)
		{
			if(!HttpListener.IsSupported) {
				Console.WriteLine("Not Supported!!");
				return;
			}
						
			// The counter goes up before each attempt, so the first port tried is 1025 and the
			// last is 65535.
			this.port = 1024;

			string prefix = "";

			while(port < 65535) {
				listener = new HttpListener();
				listener.Realm = "PC-Backup Register Server";
				
				port++;
				prefix = string.Format("http://localhost:{0}/PBACK/", port);
				listener.Prefixes.Add(prefix);
				
				
				// Start throws when the port is taken or cannot be opened, and the loop then moves
				// on to the next port.
				try {
					listener.Start();
				}
				catch {continue;}
				break;
			}

			url = prefix;

			/* 非同期応答　*/
			listener.BeginGetContext(new AsyncCallback(ListenerCallback), listener);
		}

		// 非同期受け付け用のコールバック
		private void ListenerCallback(IAsyncResult ar)
		{

			// Listener復元
			HttpListener listener = ar.AsyncState as HttpListener;

			if(!listener.IsListening) {
				return;
			}

			HttpListenerContext context = listener.EndGetContext(ar);
			// The next accept is armed before this request is handled, so another client can be
			// accepted while this page is built.
			listener.BeginGetContext(new AsyncCallback(ListenerCallback), listener);

			if( !TaskExecution(context)) {
				listener.Stop();
			}
		}

		bool 	TaskExecution(HttpListenerContext context) {

			// クライアントからのリクエストを取得する



			HttpListenerRequest request = context.Request;
			
			// The path test is case-sensitive.
			if(request.Url.AbsolutePath.StartsWith("/PBACK/admin/")) {
				StringBuilder sb = new StringBuilder();
				sb.AppendLine("<HTML>");
				sb.AppendLine("<HEAD>");
				sb.AppendLine("<META http-equiv=\"Content-Type\" content=\"text/html; charset=UTF-8\">");
				sb.AppendLine("</HEAD>");
				sb.AppendLine("<BODY>");

				sb.AppendLine("<table border=\"1\" cellspacing=\"0\" width=\"200\"><tbody><tr>");
				sb.AppendLine("<th>fid</th><th>new</th><th>done</th><th>abort</th>");
				sb.AppendLine("</tr>");
				
				List<int> fids;
				family.GetJobParents(out fids);
				foreach(int fid in fids) {
					IModule.JobCounter jc = new IModule.JobCounter();
					family.GetJobCount(fid, ref jc);

					sb.AppendLine("<tr>");
					sb.AppendFormat("<td width=\"2%\">{0}</td>", fid);
					sb.AppendFormat("<td width=\"2%\">{0}</td>", jc.New);
					sb.AppendFormat("<td width=\"2%\">{0}</td>", jc.Done);
					sb.AppendFormat("<td width=\"2%\">{0}</td>", jc.Abort);
					sb.AppendLine("</tr>");
				}

				sb.AppendLine("</tbody></table>");
				
				
				
				sb.AppendLine("<table border=\"1\" cellspacing=\"0\"><tbody><tr>");
				sb.AppendLine("<th>fid</th><th>id</th><th>target</th><th>name</th><th>status</th><th>created</th>");
				sb.AppendLine("</tr>");
				
				foreach(IModule.JobQueueItem job in this.spool.spool) {
					sb.AppendLine("<tr>");
					sb.AppendFormat("<td width=\"2%\">{0}</td>", job.familyId);
					sb.AppendFormat("<td width=\"2%\">{0}</td>", job.id);
					sb.AppendFormat("<td>{0}</td>", job.targetid);
					sb.AppendFormat("<td>{0}</td>", job.name);
					sb.AppendFormat("<td>{0}</td>", job.Status);
					sb.AppendFormat("<td>{0}</td>", job.createTime);
					sb.AppendLine("</tr>");
				}
				sb.AppendLine("</tbody></table>");
				sb.AppendLine("</BODY></HTML>");
				
				this.SendResponse(context.Response, sb.ToString());
			}
			else {
				context.Response.StatusCode = 404;
				context.Response.Close();
			}
			
			return true;

		}
		
		private void SendResponse(HttpListenerResponse response, string resString)
		{
			Encoding resEnc = Encoding.UTF8;
			// Responseにレスポンスデータ格納
			byte[] buff = resEnc.GetBytes(resString);
			response.StatusCode = 200;
			response.ContentType = "text/html";
			// The length is the UTF-8 byte count rather than the string length, so non-ASCII text
			// is not cut short.
			response.ContentLength64 = buff.Length;
			response.ContentEncoding = resEnc;
			response.OutputStream.Write(buff, 0, buff.Length);
			response.Close();
			
			Console.WriteLine(String.Format("{0} △HTTPレスポンス応答△", DateTime.Now.ToString()));
		}		
	}
}
