/*
 * Implements a Visual Studio add-in that places six commands on the code window context menu and,
 * when one runs, writes WiX snippets into the active document at its selection. OnConnection keeps
 * the DTE and add-in objects and registers the commands only during UI setup. QueryStatus enables
 * every command under this add-in's name prefix, and Exec maps each full command name to an insert
 * method. The insert methods replace or insert at the active TextSelection, filling templates from
 * GenerateId and GenerateRandomShortFilename. They all depend on _applicationObject, so
 * OnConnection must have run before any command executes.
 */
using System;
using System.Resources;
using Extensibility;
using EnvDTE;
using EnvDTE80;
using System.IO;
using System.Runtime.InteropServices;

using Microsoft.VisualStudio.CommandBars;

namespace WiXHelper
{
	public partial class AddIn : IDTExtensibility2, IDTCommandTarget
	{
		public AddIn( )
		{
		}

		/// <summary>
		/// Set in OnConnection and read by every insert method to reach the active document's
		/// selection.
		/// </summary>
		private DTE2 _applicationObject;
		private EnvDTE.AddIn _addInInstance;

		public void OnConnection(object application, ext_ConnectMode connectMode, object addInInst,
			ref Array custom)
		{
			_applicationObject = (DTE2) application;
			_addInInstance = (EnvDTE.AddIn) addInInst;

			// Menu items are created only in the UI setup connect mode; in other connect modes
			// only the two fields are stored.
			if( connectMode == ext_ConnectMode.ext_cm_UISetup )
			{
				AddContextMenuItem
				(
					_applicationObject,
					_addInInstance,
					new string[] { "Code Window" },
					"InsertFileId",
					"Insert Random WiX Id",
					101,
					true,
					5
				);
				AddContextMenuItem
				(
					_applicationObject,
					_addInInstance,
					new string[] { "Code Window" },
					"InsertShortFileName",
					"Insert Random WiX Short Filename",
					101,
					false,
					6
				);
				AddContextMenuItem
				(
					_applicationObject,
					_addInInstance,
					new string[] { "Code Window" },
					"InsertDirectoryElement",
					"Insert WiX Directory",
					101,
					false,
					7
				);
				AddContextMenuItem
				(
					_applicationObject,
					_addInInstance,
					new string[] { "Code Window" },
					"InsertComponentElement",
					"Insert WiX Component",
					101,
					false,
					8
				);
				AddContextMenuItem
				(
					_applicationObject,
					_addInInstance,
					new string[] { "Code Window" },
					"InsertFileElement",
					"Insert WiX File",
					101,
					false,
					9
				);
				AddContextMenuItem
				(
					_applicationObject,
					_addInInstance,
					new string[] { "Code Window" },
					"InsertFileAndShortcutElement",
					"Insert WiX File And Shortcut",
					101,
					false,
					10
				);
			}
		}

		public void QueryStatus( string commandName, vsCommandStatusTextWanted neededText,
			ref vsCommandStatus status, ref object commandText )
		{
			// Only status queries that ask for no text and name a command under this prefix are
			// answered; all other queries leave status as the caller passed it.
			if( neededText == vsCommandStatusTextWanted.vsCommandStatusTextWantedNone
			&&	commandName.StartsWith( "WiXHelper.AddIn." ) )
			{
				status = vsCommandStatus.vsCommandStatusSupported
					   | vsCommandStatus.vsCommandStatusEnabled;
			}
		}

		public void Exec
		(
			string commandName,
			vsCommandExecOption executeOption,
			ref object varIn,
			ref object varOut,
			ref bool handled
		)
		{
			// Stays false for unknown command names and for any execute option other than
			// DoDefault, so such requests are left to other handlers.
			handled = false;
			if( executeOption == vsCommandExecOption.vsCommandExecOptionDoDefault )
			{
				switch( commandName )
				{
				case "WiXHelper.AddIn.InsertFileId":
					InsertFileId( );
					handled = true;
					break;
				case "WiXHelper.AddIn.InsertShortFileName":
					InsertShortFileName( );
					handled = true;
					break;
				case "WiXHelper.AddIn.InsertDirectoryElement":
					InsertDirectoryTag( );
					handled = true;
					break;
				case "WiXHelper.AddIn.InsertComponentElement":
					InsertComponentTag( );
					handled = true;
					break;
				// This command and the one below share InsertFileTag and differ only in the
				// shortcut flag.
				case "WiXHelper.AddIn.InsertFileElement":
					InsertFileTag( false );
					handled = true;
					break;
				case "WiXHelper.AddIn.InsertFileAndShortcutElement":
					InsertFileTag( true );
					handled = true;
					break;
				}
			}
		}

		public void OnDisconnection(ext_DisconnectMode disconnectMode, ref Array custom)
		{
		}

		public void OnAddInsUpdate(ref Array custom)
		{
		}

		public void OnStartupComplete(ref Array custom)
		{
		}

		public void OnBeginShutdown(ref Array custom)
		{
		}

		private void InsertFileId()
		{
			// Without a selection on the active document nothing is inserted.
			if( _applicationObject.ActiveDocument.Selection != null )
			{
				var selection = (TextSelection)_applicationObject.ActiveDocument.Selection;
				selection.Text = GenerateId( 10 );
			}
		}
		private void InsertShortFileName()
		{
			if( _applicationObject.ActiveDocument.Selection != null )
			{
				var selection = (TextSelection)_applicationObject.ActiveDocument.Selection;
				selection.Text = GenerateRandomShortFilename( );
			}
		}
		private void InsertFileReference()
		{
			if( _applicationObject.ActiveDocument.Selection != null )
			{
				var selection = (TextSelection)_applicationObject.ActiveDocument.Selection;
				selection.Text = GenerateRandomShortFilename( );
			}
		}
		private void InsertComponentTag()
		{
			// Doubled quotes are verbatim-string escapes, so Id stays empty and only {0} is
			// filled, with a GUID in "D" form (32 hex digits in hyphenated groups).
			const string xmlTag = @"
<Component Id="""" Guid=""{0}"">

</Component>
";
			if( _applicationObject.ActiveDocument.Selection != null )
			{
				var selection = (TextSelection)_applicationObject.ActiveDocument.Selection;
				// vsInsertFlagsContainNewText makes the selection cover the inserted snippet
				// afterwards.
				selection.Insert
				(
					string.Format
					(
						xmlTag,
						Guid.NewGuid( ).ToString( "D" )
					),
					(int)vsInsertFlags.vsInsertFlagsContainNewText
				);
			}
		}
		private void InsertDirectoryTag()
		{
			const string xmlTag = @"
 <Directory Id=""{0}"" Name=""{1}"" LongName="""">

</Directory>
";
			if( _applicationObject.ActiveDocument.Selection != null )
			{
				var selection = (TextSelection)_applicationObject.ActiveDocument.Selection;
				selection.Insert
				(
					string.Format
					(
						xmlTag,
						GenerateId( 10 ),
						GenerateRandomShortFilename( )
					),
					(int)vsInsertFlags.vsInsertFlagsContainNewText
				);
			}
		}
		private void InsertFileTag( bool includeShortcut )
		{
			// {2} is filled either with the self-closing " />" ending or with the formatted
			// Shortcut block that closes the File element.
			const string xmlTag = @"
<File Id=""{0}"" Name=""{1}"" LongName="""" DiskId=""1"" Source="""" Vital=""yes""{2}";
			const string xmlNoShortcutTag = " />\r\n";
			const string xmlShortcutTag = @">
<Shortcut Id=""{0}"" Directory=""ProgramMenuDir|DesktopFolder"" Name=""{1}"" LongName="""" WorkingDirectory=""INSTALLDIR"" />
</File>
";
			if( _applicationObject.ActiveDocument.Selection != null )
			{
				var selection = (TextSelection)_applicationObject.ActiveDocument.Selection;
				if( !includeShortcut )
				{
					selection.Insert
					(
						string.Format
						(
							xmlTag,
							GenerateId( 10 ),
							GenerateRandomShortFilename( ),
							xmlNoShortcutTag
						),
						(int)vsInsertFlags.vsInsertFlagsContainNewText
					);
				}
				else
				{
					// The Shortcut block is formatted first with its own Id and short name; its
					// result is passed as an argument, so it is not parsed again for placeholders.
					selection.Insert
					(
						string.Format
						(
							xmlTag,
							GenerateId( 10 ),
							GenerateRandomShortFilename( ),
							string.Format
							(
								xmlShortcutTag,
								GenerateId( 10 ),
								GenerateRandomShortFilename( )
							)
						),
						(int)vsInsertFlags.vsInsertFlagsContainNewText
					);
				}
			}
		}

		private string GenerateRandomShortFilename( )
		{
			// Yields an 8.3 style name, for example GenerateId(8) "c4f0a91e" plus GenerateId(3)
			// "b7d" gives "c4f0a91e.b7d", always 12 characters.
			return string.Format
			(
				"{0}.{1}",
				GenerateId( 8 ),
				GenerateId( 3 )
			);
		}
		private string GenerateId( int length )
		{
			// Seeded from the current millisecond, so calls within the same millisecond start from
			// the same seed; the characters copied from the GUID still differ because each call
			// creates a new GUID.
			var rand = new Random( DateTime.Now.Millisecond );
			// Next(97, 102) excludes 102, so the first character is a lowercase letter from 'a' to
			// 'e'.
			string Result = ( (char)rand.Next( 97, 102 ) ).ToString( );
			string GuidStr = Guid.NewGuid( ).ToString( "N" );
			// Appends length-1 characters picked from the 32 hex digits of a fresh GUID; Next(0,
			// 31) gives indexes 0 to 30. GenerateId(10) gives one letter followed by nine hex
			// digits.
			for( int i = 0; i < ( length - 1 ); i++ )
				Result += GuidStr.Substring( rand.Next( 0, 31 ), 1 );
			return Result;
		}
	}
}
