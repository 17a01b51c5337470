/*
 * Drives the add-in through Host, which loads it, records the menu built during UI setup and runs
 * commands on a text selection. The tests check four things: the menu layout, that each menu item
 * replaces the selection with matching text, that unsupported or non-default calls leave the text
 * alone, and that Log.Write appends lines. Each test builds its own Host, so no text or menu state
 * carries over.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using EnvDTE;
using VisualStudio;
using Xunit;

namespace WiXHelper.Tests
{
	public class AddInTests
	{
		private const string Id = "[a-e][0-9a-f]{9}";
		/// <summary>
		/// An 8.3 name, for example b1234abc.d0f, with the same first-letter range as Id.
		/// </summary>
		private const string ShortName = @"[a-e][0-9a-f]{7}\.[a-e][0-9a-f]{2}";
		/// <summary>
		/// This tag is left unclosed so the two File cases can end it with " /&gt;" or with a
		/// Shortcut child.
		/// </summary>
		private const string FileTag = @"\s*<File Id=""ID"" Name=""SHORT"" LongName="""" DiskId=""1"" Source="""" Vital=""yes""";

		[Fact]
		public void UISetupPutsTheSixItemsOnTheCodeWindowMenu( )
		{
			// Only the first item, at position 5, starts a group, and positions run without gaps
			// up to 10.
			Assert.Equal
			(
				new[]
				{
					"5 Insert Random WiX Id WiXHelper.AddIn.InsertFileId True",
					"6 Insert Random WiX Short Filename WiXHelper.AddIn.InsertShortFileName False",
					"7 Insert WiX Directory WiXHelper.AddIn.InsertDirectoryElement False",
					"8 Insert WiX Component WiXHelper.AddIn.InsertComponentElement False",
					"9 Insert WiX File WiXHelper.AddIn.InsertFileElement False",
					"10 Insert WiX File And Shortcut WiXHelper.AddIn.InsertFileAndShortcutElement False"
				},
				new Host( ).Menu
					.Where( m => m.Bar == "Code Window" )
					.OrderBy( m => m.Position )
					.Select( m => $"{m.Position} {m.Caption} {m.Command} {m.BeginGroup}" )
			);
		}

		/// <summary>
		/// \s* accepts any whitespace the add-in adds, and the escaped \| matches a literal pipe in
		/// the Directory value.
		/// </summary>
		[Theory]
		[InlineData( "Insert Random WiX Id", "ID" )]
		[InlineData( "Insert Random WiX Short Filename", "SHORT" )]
		[InlineData( "Insert WiX Directory", @"\s*<Directory Id=""ID"" Name=""SHORT"" LongName="""">\s*</Directory>\s*" )]
		[InlineData( "Insert WiX Component", @"\s*<Component Id="""" Guid=""[0-9a-f]{8}(-[0-9a-f]{4}){3}-[0-9a-f]{12}"">\s*</Component>\s*" )]
		[InlineData( "Insert WiX File", FileTag + @" />\s*" )]
		[InlineData( "Insert WiX File And Shortcut", FileTag + @">\s*<Shortcut Id=""ID"" Directory=""ProgramMenuDir\|DesktopFolder"" Name=""SHORT"" LongName="""" WorkingDirectory=""INSTALLDIR"" />\s*</File>\s*" )]
		public void EachItemReplacesTheSelection( string caption, string inserted )
		{
			string text = new Host( ).Run( "<Wix>selected</Wix>", caption, "selected" );
			// Replace is case-sensitive, so the "Id" and "Guid" attribute names stay untouched.
			// The anchors prove that only the selection changed.
			Assert.Matches( "^<Wix>" + inserted.Replace( "ID", Id ).Replace( "SHORT", ShortName ) + "</Wix>$", text );
		}

		[Fact]
		public void CommandsThatAreNotTheAddInsOrNotDefaultAreLeftAlone( )
		{
			var host = new Host( );
			// This caption is not on the menu, so Run passes it on as a command name, and
			// QueryStatus does not report it as supported and enabled.
			Assert.Contains( "not supported", Assert.Throws<InvalidOperationException>( ( ) => host.Run( "", "Insert WiX Feature", null ) ).Message );
			// This command passes the status check, but Exec leaves handled false.
			Assert.Contains( "did not handle", Assert.Throws<InvalidOperationException>( ( ) => host.Run( "", "WiXHelper.AddIn.InsertFileReference", null ) ).Message );
			var target = (IDTCommandTarget)host.AddIn;
			vsCommandStatus status = vsCommandStatus.vsCommandStatusUnsupported;
			object text = null, varIn = null, varOut = null;
			target.QueryStatus( "WiXHelper.AddIn.InsertFileId", vsCommandStatusTextWanted.vsCommandStatusTextWantedName, ref status, ref text );
			Assert.Equal( vsCommandStatus.vsCommandStatusUnsupported, status );
			// handled starts true, so the assert proves that Exec cleared it.
			bool handled = true;
			target.Exec( "WiXHelper.AddIn.InsertFileId", vsCommandExecOption.vsCommandExecOptionShowHelp, ref varIn, ref varOut, ref handled );
			Assert.False( handled );
			// Text is still "" from the Run call above, so any insertion would show here.
			Assert.Equal( "", host.Text );
		}

		[Fact]
		public void LogWriteAppendsALine( )
		{
			// File.Delete does not throw on a missing file, and deleting first leaves only this
			// test's lines.
			File.Delete( "WiXHelper.log" );
			Log.Write( "first" );
			Log.Write( "second" );
			Assert.Equal( "first\r\nsecond\r\n", File.ReadAllText( "WiXHelper.log" ) );
		}
	}
}
