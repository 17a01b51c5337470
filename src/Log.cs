/*
 * Appends a message and a CRLF to WiXHelper.log in the current working directory.
 */
using System.IO;
using Extensibility;
using EnvDTE;
using EnvDTE80;

namespace WiXHelper
{
	public static class Log
	{
		public static void Write( string Message )
		{
			File.AppendAllText
			(
				"WiXHelper.log",
				string.Format( "{0}\r\n", Message )
			);
		}
	}
}
