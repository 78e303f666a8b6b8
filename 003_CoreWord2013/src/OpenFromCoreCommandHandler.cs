/*
 * Wires a single Open from Core ribbon button to an async function supplied by the caller. It
 * serves that button's image, label and screen tip from SharedResources; any other control id gets
 * a null image and an empty label and tip.
 */
using System.Drawing;
using Microsoft.Office.Core;
using CoreShared2013;
using CoreWord2013.Properties;


namespace CoreWord2013
{
	public class OpenFromCoreCommandHandler : CommandCallbackHandlerWordBase
	{
		/// <summary>
		/// The function is stored under "btnOpenFromCore", the same id the getters below match on.
		/// </summary>
		public OpenFromCoreCommandHandler(AsyncFunc<bool> funcAsync)  : base(new CommandCallbackConfigParameters())
		{
			// Add command function
			AddCommandAsyncFunc("btnOpenFromCore", funcAsync);
		}

		public override Image OnGetImage(IRibbonControl control)
		{
			if (control.Id == "btnOpenFromCore")
			{
				return SharedResources.GetImage(ImageID.Open);
			}

			return null;
		}

		public override void OnAction(IRibbonControl control)
		{
			base.OnAction(control);
		}

		public override string OnGetLabel(IRibbonControl control)
		{
			var result = string.Empty;

			if (control.Id == "btnOpenFromCore")
			{
				result = SharedResources.GetString(StringID.Label_OpenFromCore);
			}

			return result;
		}

		public override string OnGetScreenTip(IRibbonControl control)
		{
			var result = string.Empty;

			if (control.Id == "btnOpenFromCore")
			{
				result = SharedResources.GetString(StringID.ScreenTip_OpenFromCore);
			}

			return result;
		}
	}
}
