// Stand-in for the VSTO runtime (not the real one): the Excel add-in's factory and the smart tag collection it creates.
using System;
using System.ComponentModel;

namespace Microsoft.Office.Tools.Excel
{
    public interface ApplicationFactory : Factory
    {
        SmartTagCollection CreateSmartTagCollection(IServiceProvider serviceProvider, object hostItemProvider, string primaryCookie, string identifier, object containerComponent);
    }
}

namespace Microsoft.Office.Tools
{
    public interface SmartTagCollection : IDisposable, ISupportInitialize
    {
    }
}
