// Stand-in for the Office host (not the real Office): the control object Office hands to every ribbon callback.
using Microsoft.Office.Core;

namespace OfficeStandIn
{
    public class RibbonControl : IRibbonControl
    {
        public RibbonControl(string id, object context = null)
        {
            Id = id;
            Context = context;
        }

        public string Id { get; private set; }

        public object Context { get; private set; }
    }
}
