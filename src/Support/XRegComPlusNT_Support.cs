/*
 * Static helpers for file, stream, resource, array, number and time handling, plus two
 * shared-instance classes, Randomer and Timer. ExtractAssembly uses FindResourceStream to locate
 * an embedded resource by name. It then writes that resource beside the loading assembly and
 * returns the path. Randomer wraps one Random object for the whole process. Timer keeps one start
 * time that Reset moves and Diff measures from. Most helpers log their inputs and results through
 * XIN.Log.
 */
using System;
using System.Windows.Forms;
using System.Text;
using System.Reflection;
using System.IO;

namespace Support
	{
	/// <summary>
	/// Summary description for Utility.
	/// </summary>
	public class Utility
		{
		/// <summary>
		/// Strips RelativePath from the end of AbsolutePath, so "C:\app\bin\x.dll" with "bin\x.dll"
		/// gives "C:\app\"; if AbsolutePath does not end with it, the result is null.
		/// </summary>
		public static String DetermineRootPath(String AbsolutePath, String RelativePath)
			{
			XIN.Log.Output("AbsolutePath=" + AbsolutePath);
			XIN.Log.Output("RelativePath=" + RelativePath);
			String tRoot = null;
			if (AbsolutePath.EndsWith(RelativePath) == true)
				{
				tRoot = AbsolutePath.Substring(0, AbsolutePath.Length-RelativePath.Length);
				}

			XIN.Log.Output("result=" + tRoot);
			return tRoot;
			}

		/// <summary>
		/// Busy-waits, pumping Windows messages so the UI keeps responding; zero or negative
		/// Seconds returns at once.
		/// </summary>
		public static void Wait(double Seconds)
			{
			DateTime Started = System.DateTime.Now;
			while (System.DateTime.Now.Subtract(Started).TotalSeconds < Seconds)
				{
				Application.DoEvents();
				}
			}
			
		/// <summary>
		/// 字串提取
		/// </summary>
		public static string Between(string Source, string Left, string Right)
			{
			// Uses the last Left and the last Right after it, so "a[1]b[2]" with "[" and "]" gives
			// "2". Without Left the result is null.
			int iRemoveLeftLen = Source.LastIndexOf(Left);
			if (iRemoveLeftLen < 0) return null;
			string tMiddle = Source.Remove(0,iRemoveLeftLen+Left.Length);
			int iMiddleWillSubstringLen = tMiddle.LastIndexOf(Right);
			return tMiddle.Substring(0,iMiddleWillSubstringLen);
			}

		public static String GetFileHash(String PVFile)
			{
			FileStream tOpenStream = new FileStream(PVFile, FileMode.Open, FileAccess.Read);
			System.Security.Cryptography.MD5CryptoServiceProvider x = new System.Security.Cryptography.MD5CryptoServiceProvider();
			byte[] tBytes = x.ComputeHash(tOpenStream);
			tOpenStream.Close(); 
			// BitConverter gives "AB-CD-..."; removing the dashes leaves the MD5 digest as 32
			// uppercase hex characters.
			return BitConverter.ToString(tBytes).Replace("-","");
			}
		
		public static void WriteIOStream(Stream tIOS, String PVPathFile)
			{
			// FileMode.Create makes a new file or truncates an existing one.
			FileStream tFS = new FileStream(PVPathFile,FileMode.Create);
			// Copies from the stream's position to its end, reading until nothing is left.
			tIOS.CopyTo(tFS);
			tFS.Flush();
			tFS.Close();
			}

		public static String ReadFileIntoString(String PVPathFile)
			{
			FileInfo uploadedFileInfo = new FileInfo(PVPathFile);

			StreamReader tSR = uploadedFileInfo.OpenText();
			String tFileContent = tSR.ReadToEnd();
			tSR.Close();
			return tFileContent;
			}

		public static void AppendStringToFile(String Content, String PVPathFile)
			{
			// Opens in append mode with UTF-16 encoding, creating the file if absent; each call
			// adds Content plus a line break.
			StreamWriter tSW = new StreamWriter(PVPathFile,true,Encoding.Unicode);
			tSW.WriteLine(Content);
			tSW.Flush();
			tSW.Close();
			}

		public static void WriteFileFromString(String PVPathFile, String content)
			{
			// false means overwrite, so earlier content is replaced.
			StreamWriter tSW = new StreamWriter(PVPathFile, false);
			tSW.Write(content);
			tSW.Close();
			}

		/// <summary>
		/// Use LocalObj = GetType().Assembly to get the dll.
		/// For example : String DBCompaction = U.ExtractAssembly("System.Data.SqlServerCe.dll",GetType().Assembly);
		/// </summary>
		public static String ExtractAssembly(String PVAssembly, Assembly LocalObj)
		{
			XIN.Log.Output("PVAssembly=" + PVAssembly);
			XIN.Log.Output("LocalObj.ToString()=" + LocalObj.GetName().FullName);

			// The resource is written into the same folder as the assembly passed in, under the
			// resource's short name.
			String tFilePath = System.IO.Path.GetDirectoryName(LocalObj.Location) + "\\" + PVAssembly;

			XIN.Log.Output("tFilePath=" + tFilePath);

			String tNS = LocalObj.GetType().Namespace;
			XIN.Log.Output("tNS=" + tNS);

			// A null result here makes the copy below throw.
			System.IO.Stream tResourceStream = FindResourceStream(PVAssembly,LocalObj);

			XIN.Log.Output("Stream Out Assembly to >" + tFilePath);

			FileStream tFS = null;
			try
			{
			tFS = new FileStream(tFilePath, FileMode.Create);
			byte[] tBytes = new byte[tResourceStream.Length];
			tResourceStream.Read(tBytes,0,(int)tResourceStream.Length);
			tFS.Write(tBytes,0,(int)tResourceStream.Length);
			tFS.Flush();
			tFS.Close();
			}
			catch(Exception Exp)
			{
				XIN.Log.Output("[ExtractAssembly]exception: " + Exp.Message);
				XIN.Log.Output("[ExtractAssembly]inner exception: " + (Exp.InnerException != null ? Exp.InnerException.ToString() : ""));
				// A file that could not be opened, such as one in use, is kept as it stands; a
				// missing file, a missing resource or a failed write is an error.
				if (tFS != null || File.Exists(tFilePath) == false) throw;
			}
			finally
			{
				// Also runs after the try already closed the stream; closing a FileStream twice is
				// harmless.
				if (tFS != null) tFS.Close();
			}

			// Also returned when an existing file was kept, so callers get the path either way.
			return tFilePath;
		}
		
		public static System.IO.Stream FindResourceStream(string PVAssembly, Assembly LocalObj)
		{
			XIN.Log.Output("PVAssembly=" + PVAssembly);
			XIN.Log.Output("LocalObj.ToString()=" + LocalObj.GetName().FullName);

			System.IO.Stream tResourceStream = null;

			string[] names = LocalObj.GetManifestResourceNames();
			for (int i = 0; i < names.Length; i++)
				{
				XIN.Log.Output("names[" + i.ToString() + "]=" + names[i]);
				// Case-insensitive suffix match, so "MyApp.Lib.System.Data.SqlServerCe.dll"
				// matches "system.data.sqlserverce.dll"; the loop does not stop, so the last
				// matching name wins and null means none matched.
				if (names[i].ToLower().EndsWith(PVAssembly.ToLower()) == true)
					{
					tResourceStream = LocalObj.GetManifestResourceStream(names[i]);
					}
				}
			return tResourceStream;
		}

		#region Array information	
		public static bool CompByteArray(byte[] pvBytes1, byte[] pvBytes2)
		{
			// Lengths are compared first; when they match, every element is checked, and the scan
			// continues even after a mismatch.
			bool isEqual = pvBytes1.Length==pvBytes2.Length;
			if (isEqual)
			{
				for (int iC=0;iC<pvBytes1.Length;iC++)
				{
					if (pvBytes1[iC] != pvBytes2[iC]) isEqual=false;
				}
			}
			return isEqual;
		}

		public static bool CompArray(int[] pvBytes1, int[] pvBytes2)
		{
			bool isEqual = pvBytes1.Length==pvBytes2.Length;
			if (isEqual)
			{
				for (int iC=0;iC<pvBytes1.Length;iC++)
				{
					if (pvBytes1[iC] != pvBytes2[iC]) isEqual=false;
				}
			}
			return isEqual;
		}

		/// <summary>
		/// Returns true if any value lies outside pvMin..pvMax inclusive, otherwise checks for
		/// duplicates; {1,5,9} with 1..8 is true because of 9, and an empty array is false.
		/// </summary>
		public static bool AnyTwoIntsTheSame(int[] pvBytes1, int pvMin, int pvMax)
		{
			for (int iC=0;iC<pvBytes1.Length;iC++)
			{
				if (pvBytes1[iC]<pvMin) return true;
				if (pvBytes1[iC]>pvMax) return true;
			}
			return Utility.AnyTwoIntsTheSame(pvBytes1);
		}

		public static bool AnyTwoIntsTheSame(int[] pvBytes1)
		{
			for (int iC=0;iC<pvBytes1.Length;iC++)
			{
				// Compares every ordered pair, skipping an element against itself, so the cost
				// grows with the square of the length.
				for (int iD=0;iD<pvBytes1.Length;iD++)
				{
					if (pvBytes1[iD] == pvBytes1[iC] && iD!=iC)
					{
						return true;
					}
				}
			}
			return false;
		}
		#endregion	//#region Array information
	
		#region Math information

		public static bool IsInt32(String pvIntStr)
		{
			bool rVal = false;
			try
			{
				// Bad format or overflow throws and leaves false; a null string converts to 0 and
				// so counts as an integer.
				Convert.ToInt32(pvIntStr);
				rVal=true;
			}
			catch
			{
			}
			return rVal;
		}

		#endregion

		
		public static String TimeSuperLong()
		{
			// Reads the clock once, so all the parts come from the same instant.
			DateTime tNow = DateTime.Now;
			// Milliseconds are padded to four digits, for example "14:03:09:0042".
			return tNow.Hour.ToString("00")+":"+tNow.Minute.ToString("00")+":"+tNow.Second.ToString("00")+":"
			+tNow.Millisecond.ToString("0000");
		}

		public static String XLFormatString(String PVString)
		{
			// Wraps the text in double quotes after turning inner double quotes into single ones,
			// so ab"c becomes "ab'c".
			return "\"" + PVString.Replace("\"","'") + "\"";
		}
		}

	/// <summary>
	/// Summary description for Randomer.
	/// </summary>
	public class Randomer
		{
		public static Randomer Value = new Randomer();
		
		public Random CurrentRandom;
		/// <summary>
		/// Runs after the Value initializer, so the shared instance gets its Random before any
		/// static member is used.
		/// </summary>
		static Randomer()
		{
			Value.CurrentRandom = new Random();
		}
		

		public static int GetRandomNum(int PVMax, bool Negative)
		{
			if (Negative==true)
			{
				// The upper bound is exclusive: PVMax 5 gives -5 through 4.
				return Value.CurrentRandom.Next(-PVMax,PVMax);
			}
			else
			{
				// Gives 0 through PVMax-1; a negative PVMax throws.
				return Value.CurrentRandom.Next(PVMax);
			}
		}

		public static int GetRandomNum(int PVMax)
		{
			return Value.CurrentRandom.Next(PVMax);
		}
		}

	/// <summary>
	/// Summary description for Timer.
	/// </summary>
	public class Timer
		{
		private static Timer CurrentTimer;
		private DateTime Start = DateTime.Now;

		static Timer()
		{
			CurrentTimer = new Timer();
			CurrentTimer.Start= DateTime.Now;
		}
	
		public static void Reset()
		{
			CurrentTimer.Start= DateTime.Now;
		}
		
		/// <summary>
		/// Milliseconds since the last Reset, or since the class was first used, rounded by
		/// Convert.ToInt64 to the nearest whole number.
		/// </summary>
		public static long Diff()
		{
			return Convert.ToInt64((DateTime.Now-CurrentTimer.Start).TotalMilliseconds);
		}
		}
	}
