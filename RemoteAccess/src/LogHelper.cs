/*
 * Appends timestamped log lines to a file named per month, opened lazily on the first Error, Info
 * or Warn call. The file lives under the folder given to SetPath, so SetPath must run before that
 * first call. Once the file is open it is not reopened, so the month in its name stays fixed.
 * Every write is flushed at once, and any exception is printed to the console rather than thrown
 * to the caller.
 */
using System;
using System.IO;
using System.Threading;

namespace RemoteAccess{
	public class LogHelper
	{
		FileStream fs;
		StreamWriter sw;
		string fname = "ra.log";
		string fpath = "";
		Mutex mtx = new Mutex();

		public void SetPath(string path)
		{
			fpath = path;
		}

		public string GetPath()
		{
			return fpath;
		}

		private string GetLogFormat(string level,string msg)
		{
			// Pads the level to six characters so messages line up, e.g. "Info" becomes "Info  ".
			string l = level.PadRight(6, ' ');
			string retmsg = DateTime.Now.ToString() + "   " + l + " " + msg;
			return retmsg;
		}

		private void CreateLogFile()
		{
			try{
				// The month is padded to two digits, so month 3 gives "03".
				string sm = DateTime.Now.Year.ToString() + "-" + DateTime.Now.Month.ToString().PadLeft(2,'0');
				fname = "ra-" + sm + ".log";
				// fpath is joined without a separator, so it needs a trailing one; an empty path
				// uses the current directory.
				string logFile = fpath + fname;
				fs = File.Open(logFile,FileMode.Append);
				sw = new StreamWriter(fs);
			}catch(Exception ex){
				// If opening fails, fs stays null and the next log call tries again.
				Console.WriteLine(ex.Message);
			}
		}

		public void Error(string msg, Exception exception)
		{
			// The file is opened and written under the mutex, which is released even when that
			// fails.
			mtx.WaitOne();
			try{
				if (fs == null)
				{
					CreateLogFile();
				}
				string logmsg = GetLogFormat("Error", exception == null ? msg : msg + " " + exception.Message);
				if(logmsg!=null)
				{
					sw.WriteLine(logmsg);
					sw.Flush();
				}
			}catch(Exception ex){
				Console.WriteLine(ex.Message);
			}finally{
				mtx.ReleaseMutex();
			}
		}

		public void Info(string msg)
		{
			mtx.WaitOne();
			try {
				if (fs == null)
				{
					CreateLogFile();
				}
				string logmsg = GetLogFormat("Info",msg);
				if(logmsg!=null)
				{
					sw.WriteLine(logmsg);
					sw.Flush();
				}
			}catch(Exception ex){
				Console.WriteLine(ex.Message);
			}finally{
				mtx.ReleaseMutex();
			}
		}

		public void Warn(string msg)
		{
			mtx.WaitOne();
			try{
				if (fs == null)
				{
					CreateLogFile();
				}
				string logmsg = GetLogFormat("Warn", msg);
				if (logmsg != null)
				{
					sw.WriteLine(logmsg);
					sw.Flush();
				}
			}catch(Exception ex){
				Console.WriteLine(ex.Message);
			}finally{
				mtx.ReleaseMutex();
			}
		}

		/// <summary>
		/// Closes the writer before its underlying stream.
		/// </summary>
		public void Close()
		{
			try{
				if (sw != null)
				{
					sw.Close();
				}
				if (fs != null)
				{
					fs.Close();
				}
			} catch (Exception ex) {
				Console.WriteLine(ex.Message);
			}
		}
	}
}
