/*
 * Binds the Save to Core ribbon buttons to one async function supplied by the caller and serves
 * their image, label and screen tip from SharedResources. The two ids, btnSaveToCore and
 * btnSaveToCoreBS, share the same function and the same resources, so every getter checks both;
 * other ids get null or an empty string.
 */
using System.Drawing;

using Microsoft.Office.Core;

using CoreShared2013;
using CoreWord2013.Properties;


namespace CoreWord2013
{
	public class SaveToCoreCommandHandler : CommandCallbackHandlerWordBase
	{        
        public SaveToCoreCommandHandler(AsyncFunc<bool> funcAsync) : base(new CommandCallbackConfigParameters())
        {
            // Add command function
            AddCommandAsyncFunc("btnSaveToCore", funcAsync);
            // The second id receives the same delegate, so both buttons run identical save logic.
            AddCommandAsyncFunc("btnSaveToCoreBS", funcAsync);
        }

        public override Image OnGetImage(IRibbonControl control)
        {
            if (control.Id == "btnSaveToCore" || control.Id == "btnSaveToCoreBS")
                return SharedResources.GetImage(ImageID.Save);

	        return null;
        }

        public override void OnAction(IRibbonControl control)
        {
            base.OnAction(control);
        }

        public override string OnGetLabel( IRibbonControl control )
        {
            string result = string.Empty;
            
            if (control.Id == "btnSaveToCore" || control.Id == "btnSaveToCoreBS")
                result = SharedResources.GetString(StringID.Label_SaveToCore);    
            
            return result;
        }

        public override string OnGetScreenTip(IRibbonControl control)
        {
            string result = string.Empty;
            
            if (control.Id == "btnSaveToCore" || control.Id == "btnSaveToCoreBS")
                result = SharedResources.GetString(StringID.ScreenTip_SaveToCore);    
            
            return result;
        }
	}
}
