/*
 * Registers one add-in command with the host and puts a button for it on each named command bar,
 * at the same position. The button can open a new menu group.
 */
using EnvDTE;
using EnvDTE80;

using Microsoft.VisualStudio.CommandBars;

namespace WiXHelper
{
	public partial class AddIn
	{
		// The host names the command "<add-in ProgID>.<name>", e.g. "WiXHelper.AddIn.InsertFileId".
		private static void AddContextMenuItem
		(
			DTE2 application,
			EnvDTE.AddIn addIn,
			string[] commandBarNames,
			string name,
			string caption,
			int bitmap,
			bool beginGroup,
			int position
		)
		{
			// AddNamedCommand2 takes this array by ref, so it must be a variable; empty here.
			object[] contextGuids = new object[] { };
			// The caption serves as both button text and tooltip. The status flags are separate
			// bits, so adding them equals combining them.
			Command command = ( (Commands2)application.Commands ).AddNamedCommand2
			(
				addIn,
				name,
				caption,
				caption,
				true,
				bitmap,
				ref contextGuids,
				(int)vsCommandStatus.vsCommandStatusSupported + (int)vsCommandStatus.vsCommandStatusEnabled,
				(int)vsCommandStyle.vsCommandStylePictAndText,
				vsCommandControlType.vsCommandControlTypeButton
			);
			foreach( string commandBarName in commandBarNames )
			{
				var control = (CommandBarControl)command.AddControl
				(
					( (CommandBars)application.CommandBars )[ commandBarName ],
					position
				);
				// BeginGroup belongs to each created control, so it is set per bar after
				// AddControl.
				control.BeginGroup = beginGroup;
			}
		}
	}
}
