// Stores the session the add-in hands to the page.
function setUser(user) { window.localStorage.setItem('user', user); }
function setToken(token) { window.localStorage.setItem('token', token); }
function setClientId(clientId) { window.localStorage.setItem('clientId', clientId); }
