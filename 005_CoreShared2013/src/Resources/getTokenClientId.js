// Reads the session the page keeps, for the add-in.
function getToken() { return window.localStorage.getItem('token'); }
function getClientId() { return window.localStorage.getItem('clientId'); }
function getUser() { return window.localStorage.getItem('user'); }
