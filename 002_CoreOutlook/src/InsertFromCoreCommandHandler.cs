/*
 * A command callback handler bound to an Outlook inspector. It is disabled whenever AllowApp is
 * false; otherwise it leaves the decision on count and selection type to the base class.
 */
namespace CoreOutlook
{
    using CoreShared2013;
    using Microsoft.Office.Interop.Outlook;

    public class InsertFromCoreCommandHandler : CommandCallbackHandlerOutlookBase
    {
        private Inspector _inspector;

        public InsertFromCoreCommandHandler(CommandCallbackConfigParameters config, Inspector inspector)
            : base(config, null)
        {
            this._inspector = inspector;
        }

        protected override bool OnGetEnabled(int count, DMSelectionType selType)
        {
            if (!this.AllowApp)
            {
                return false;
            }

            return base.OnGetEnabled(count, selType);
        }
    }
}
