// Stand-in for Visual Studio, the add-in's host, which does not run here. It does the host's part and no
// more: it loads the add-in that WiXHelper.AddIn names, hands it the automation objects that it calls
// (made with DispatchProxy), records the menu that UI setup builds and runs the add-in's commands on the
// selection of one document's text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using EnvDTE;
using EnvDTE80;
using Extensibility;
using Microsoft.VisualStudio.CommandBars;

namespace VisualStudio
{
	// Implements an automation interface by handing each call, by method name, to a handler.
	public class Automation : DispatchProxy
	{
		private Func<string, object[], object> handler;

		public static T Make<T>( Func<string, object[], object> handler )
		{
			T proxy = Create<T, Automation>( );
			( (Automation)(object)proxy ).handler = handler;
			return proxy;
		}

		protected override object Invoke( MethodInfo method, object[] args )
		{
			return handler( method.Name, args );
		}
	}

	public class MenuItem
	{
		public string Bar, Caption, Command;
		public int Position;
		public bool BeginGroup;
	}

	public class Host
	{
		public readonly List<MenuItem> Menu = new List<MenuItem>( );
		public readonly IDTExtensibility2 AddIn;
		// The active document's text and its selection, a span that setting Text or Insert replaces.
		public string Text;
		public int Start, Length;

		// Loads the add-in named by the registration file in this program's folder and connects it.
		public Host( )
		{
			XNamespace ns = "http://schemas.microsoft.com/AutomationExtensibility";
			XElement addin = XDocument.Load( Path.Combine( AppContext.BaseDirectory, "WiXHelper.AddIn" ) )
				.Root.Element( ns + "Addin" );
			string progId = (string)addin.Element( ns + "FullClassName" );
			AddIn = (IDTExtensibility2)Assembly
				.LoadFrom( Path.Combine( AppContext.BaseDirectory, (string)addin.Element( ns + "Assembly" ) ) )
				.CreateInstance( progId );
			var selection = Automation.Make<TextSelection>( ( name, args ) =>
			{
				string inserted = (string)args[ 0 ];
				Text = Text.Remove( Start, Length ).Insert( Start, inserted );
				bool contain = name == "Insert" && ( (int)args[ 1 ] & (int)vsInsertFlags.vsInsertFlagsContainNewText ) != 0;
				Start += contain ? 0 : inserted.Length;
				Length = contain ? inserted.Length : 0;
				return null;
			} );
			var document = Automation.Make<Document>( ( name, args ) => selection );
			var bars = Automation.Make<CommandBars>( ( name, args ) =>
				Automation.Make<CommandBar>( ( barName, barArgs ) => args[ 0 ] ) );
			var commands = Automation.Make<Commands2>( ( name, args ) =>
				Automation.Make<Command>( ( addControl, controlArgs ) =>
				{
					var item = new MenuItem
					{
						Bar = ( (CommandBar)controlArgs[ 0 ] ).Name,
						Caption = (string)args[ 2 ],
						Command = progId + "." + args[ 1 ],
						Position = (int)controlArgs[ 1 ]
					};
					Menu.Add( item );
					return Automation.Make<CommandBarControl>( ( beginGroup, groupArgs ) =>
						item.BeginGroup = (bool)groupArgs[ 0 ] );
				} ) );
			var application = Automation.Make<DTE2>( ( name, args ) =>
				name == "get_ActiveDocument" ? document : name == "get_Commands" ? commands : bars );
			var addInObject = Automation.Make<EnvDTE.AddIn>( ( name, args ) => progId );
			Array custom = new object[] { };
			AddIn.OnConnection( application, ext_ConnectMode.ext_cm_UISetup, addInObject, ref custom );
			AddIn.OnConnection( application, ext_ConnectMode.ext_cm_AfterStartup, addInObject, ref custom );
		}

		// Runs item, a menu caption or a full command name, on text with the first occurrence
		// of selected (or an empty selection at its end), and returns the changed text.
		public string Run( string text, string item, string selected )
		{
			Text = text;
			Start = selected == null ? text.Length : text.IndexOf( selected, StringComparison.Ordinal );
			Length = selected == null ? 0 : selected.Length;
			if( Start < 0 )
				throw new InvalidOperationException( "Not found in the document: " + selected );
			string command = Menu.Where( m => m.Caption == item ).Select( m => m.Command ).FirstOrDefault( ) ?? item;
			var target = (IDTCommandTarget)AddIn;
			vsCommandStatus status = vsCommandStatus.vsCommandStatusUnsupported;
			object commandText = null;
			target.QueryStatus( command, vsCommandStatusTextWanted.vsCommandStatusTextWantedNone, ref status, ref commandText );
			if( status != ( vsCommandStatus.vsCommandStatusSupported | vsCommandStatus.vsCommandStatusEnabled ) )
				throw new InvalidOperationException( "The command is not supported and enabled: " + item );
			object varIn = null, varOut = null;
			bool handled = false;
			target.Exec( command, vsCommandExecOption.vsCommandExecOptionDoDefault, ref varIn, ref varOut, ref handled );
			if( !handled )
				throw new InvalidOperationException( "The add-in did not handle the command: " + item );
			return Text;
		}
	}

	public static class Program
	{
		public static int Main( string[] args )
		{
			try
			{
				var host = new Host( );
				if( args.Length == 1 )
				{
					foreach( MenuItem item in host.Menu.Where( m => m.Bar == "Code Window" ).OrderBy( m => m.Position ) )
						Console.WriteLine( "{0}{1}  {2}  {3}", item.BeginGroup ? "----\n" : "", item.Position, item.Caption, item.Command );
					return 0;
				}
				string text = host.Run( File.ReadAllText( args[ 0 ] ), args[ 1 ], args.Length > 2 ? args[ 2 ] : null );
				File.WriteAllText( args[ 0 ], text );
				Console.Write( text );
				return 0;
			}
			catch( InvalidOperationException e )
			{
				Console.Error.WriteLine( e.Message );
				return 1;
			}
		}
	}
}
