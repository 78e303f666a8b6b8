/*
 * Callback signature that passes one integer ID and returns nothing.
 */
namespace CoreOutlook
{
    public delegate void InspectorClosedDelegate(int ID);
}
