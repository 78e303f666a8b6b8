// Connects the page to the add-in: the page reports its result through window.desktopBridge.
window.desktopBridge = {
    success: function (data) { window.external.ResponseSuccess(typeof data === 'string' ? data : JSON.stringify(data)); },
    failed: function (data) { window.external.ResponseFailed(typeof data === 'string' ? data : JSON.stringify(data)); }
};
