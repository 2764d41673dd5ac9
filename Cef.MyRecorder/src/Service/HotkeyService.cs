/*
 * Holds the hotkey macros read from application configuration and raises HotkeyExecuted when a
 * released key combination matches one of them. The list is rebuilt by ResetConfiguration, with
 * the show/hide shortcut first and then the macro shortcuts. A global key-up hook feeds
 * HookManager_KeyUp, which matches Alt, Control, Shift and the key code exactly against each
 * macro.
 */
using Cef.MyRecorder.View;
using Cef.MyRecorder.ViewModel;
using Gma.UserActivityMonitor;
using System.Collections.Generic;
using System.Linq;

namespace Cef.MyRecorder.Service
{
	public class HotkeyService : IHotkeyService
    {
		private List<HotkeyMacro> _macros;

        public event HotkeyExecutedDelegate HotkeyExecuted;

        public HotkeyService()
		{
			ResetConfiguration();
			// The hook is attached only after the list is built, so the handler never reads a null
			// list.
			HookManager.KeyUp += new HookManagerKeyEventHandler(this.HookManager_KeyUp);
		}

		public void ResetConfiguration()
		{
			IApplicationConfigurationService applicationConfigurationService = ServiceLocator.ApplicationConfigurationService;
			this._macros = new List<HotkeyMacro>();
			this._macros.Add(applicationConfigurationService.GetShowHideAppShortcut());
			this._macros.AddRange(applicationConfigurationService.GetMacroShortcuts());
			// A shortcut whose key part is no Keys name (empty, or a lowercase or unknown name) can
			// never be pressed; it is dropped, since parsing it in the key hook would throw there.
			this._macros.RemoveAll(m => { try { m.Shortcut.GetApplicationShortcutCommands(); return false; } catch { return true; } });
		}

		private void HookManager_KeyUp(object sender, HookManagerKeyEventArgs args)
		{
			// Any runs first, so the lookup below happens only on a match. SingleOrDefault throws
			// when two macros share one combination, and the empty catch then drops that press
			// without raising the event.
			if (this._macros.Any(m =>
			{
				BrowserTabKeyboardEventArgs applicationShortcutCommands = m.Shortcut.GetApplicationShortcutCommands();
				return applicationShortcutCommands.AltKey == args.AltKey
					&& applicationShortcutCommands.ControlKey == args.ControlKey
					&& applicationShortcutCommands.ShiftKey == args.ShiftKey
					&& applicationShortcutCommands.KeyCode == args.KeyCode;
			}))
			{
				try
				{
					HotkeyMacro hotkey = (from m in this._macros
										  where m.Shortcut.GetApplicationShortcutCommands().AltKey == args.AltKey 
											&& m.Shortcut.GetApplicationShortcutCommands().ControlKey == args.ControlKey 
											&& m.Shortcut.GetApplicationShortcutCommands().ShiftKey == args.ShiftKey 
											&& m.Shortcut.GetApplicationShortcutCommands().KeyCode == args.KeyCode
										  select m).SingleOrDefault<HotkeyMacro>();
					this.FireHotkeyExecuted(hotkey);
				}
				catch
				{
				}
			}
		}


		private void FireHotkeyExecuted(HotkeyMacro hotkey)
		{
			this.HotkeyExecuted?.Invoke(this, hotkey);
		}
	}
}
