// STAND-IN for the companion program ("tray app", process AlraViaCore) that the
// Office add-ins talk to. It is NOT the real companion: it implements what the
// C# code expects (see shared/trayapp-protocol.md) on top of a small document
// store on disk, for local runs and tests.
//
// Usage: node server.js [storeDir] [port]   (or TRAYAPP_STORE, TRAYAPP_PORT,
// TRAYAPP_HOST; defaults: $TMPDIR/trayapp-store, 51617, 127.0.0.1).
// Store: <storeDir>/index.json (user id, folders, documents) and
// <storeDir>/docs/<docId>/<name>; seeded from ./samples when index.json is missing.
// Root folder id 1, subfolder "Projects" id 2, documents from id 3 on, user 1001.
//
// Page-choice requests: what a user picks in a page. The pages' buttons send
// them; runs and tests send the same. Answers are JSON. "Emits" means: sent to
// ALL connected /officeService sockets (the waiting dialog is the open one).
// Ids are numbers; lists are comma separated. transactionId is optional
// (the page passes the id=G of its URL hash); a random one is used otherwise.
//
//   POST /stub/open?id=D[&edit=1][&transactionId=T]                     (mode 0)
//     copies D to $HOME/.otcoresettings/<user>/<D>/<name>, emits FileOpened
//     (FileOpenedEdit with edit=1) {transactionId, latestPath, flags}; latestPath is
//     "$HOME/.otcoresettings\<user>\<D>\<name>" (backslashes after .otcoresettings).
//     Answer: {event, payload, sockets}.
//   POST /stub/insert?ids=D1,D2[&transactionId=T]                       (mode 2)
//     copies to a fresh folder under os.tmpdir(), emits FilesDownloaded
//     {transactionId, filePaths}.
//   POST /stub/link?ids=D1,D2[&transactionId=T]                         (mode 6)
//     emits LinksCreated {transactionId, links:[{name, shareViewLink}]}.
//   POST /stub/save?name=N[&parentId=F][&overwrite=1][&path=LOCAL]      (mode 1)
//     answers the save option the page hands to window.external.ResponseSuccess:
//     {saveFileName, node:{node:{id}}, overwriteFlag}. It also records a pending
//     save. RULE: a POST /api/v1/documents that stores a file named like a pending
//     save (case-insensitive) ends that save: the stand-in puts the cached copy at
//     $HOME/.otcoresettings/<user>/<newId>/<name> and emits OKToSave
//     {transactionId, tempPath: os.tmpdir(), latestPath: backslash form}.
//     With path=LOCAL the stand-in does the add-in's upload itself at once (same
//     collision rules) and the answer also carries {document, emitted}.
//   POST /stub/upload?parentId=F[&link=1][&overwrite=1][&transactionId=T]  (modes 3, 7)
//     JSON body {paths:[...]} or the GetUploadFiles() JSON {files:[{FilePath, FileName}]};
//     stores the local files (FileName or the path's name). link=1 (mode 7) also
//     emits LinksCreated for the stored documents. Answer: {documents[, event, payload]}.
//   POST /stub/oktoupload?parentId=F[&transactionId=T]
//     emits OKToUpload {parentId, transactionId} (UploadPage then emits UploadFiles,
//     which the stand-in stores and answers with UploadComplete on that socket).
//   POST /stub/movecopy?ids=D1,D2&parentId=F&action=move|copy           (mode 4)
//     moves or copies into folder F, emits MoveCopyComplete {action, parentId, documents}.
//   POST /stub/metadata?ids=D1[,D2]   JSON body (optional) merged into the documents'
//     metadata; emits MetadataComplete {resourceIDs, metadata}.
//   POST /stub/flags?id=D&canViewMetadata=0|1   sets the flag fileEntry reports.
//   POST /stub/flags?allowApp=0|1   sets the allowApp that testAppFlag reports (1 at start).
//   POST /stub/notify?type=trayApp.session.end  emits `notification` {type} on /notification.
//   GET  /stub/store   {userId, folders, documents:[{id, name, parentId, size, canViewMetadata}]}
//   POST /stub/session?check=401,404,...&login=401&serverUrl=503   statuses the next session
//     checks (checkUpdateSession) / logins / server address requests (config/serverUrl)
//     answer, one each, then 200 again; replaces all three queues, so a bare POST
//     /stub/session resets them. Answer: the statuses that were still queued
//     {check, login, serverUrl} (shows how many requests the code made).
'use strict';
const http = require('http');
const fs = require('fs');
const path = require('path');
const os = require('os');
const crypto = require('crypto');
const Busboy = require('busboy');

const storeDir = path.resolve(process.argv[2] || process.env.TRAYAPP_STORE || path.join(os.tmpdir(), 'trayapp-store'));
const port = Number(process.argv[3] || process.env.TRAYAPP_PORT || 51617);
const host = process.env.TRAYAPP_HOST || '127.0.0.1';
const base = `http://localhost:${port}`;
const LANDING = '/portal/';
const SIGNIN = '/signin/';
const pagesDir = path.join(__dirname, 'pages');
const log = (...a) => console.log(new Date().toISOString(), ...a);

// ---- document store ----
const indexFile = path.join(storeDir, 'index.json');
let store;
const saveIndex = () => fs.writeFileSync(indexFile, JSON.stringify(store, null, 2));
const docFile = d => path.join(storeDir, 'docs', String(d.id), d.name);
const same = (a, b) => a.toLowerCase() === b.toLowerCase();

function loadStore() {
  fs.mkdirSync(storeDir, { recursive: true });
  if (fs.existsSync(indexFile)) { store = JSON.parse(fs.readFileSync(indexFile, 'utf8')); return; }
  store = {
    userId: 1001, nextId: 3,
    folders: [{ id: 1, name: 'Home', parentId: null }, { id: 2, name: 'Projects', parentId: 1 }],
    documents: [],
  };
  const samples = path.join(__dirname, 'samples');
  for (const f of fs.readdirSync(samples).sort()) putDoc(f, 1, fs.readFileSync(path.join(samples, f)), false);
}

function fail(status, message) { const e = new Error(message); e.status = status; return e; }
const getDoc = id => store.documents.find(d => d.id === Number(id));
function needDoc(id) { const d = getDoc(id); if (!d) throw fail(404, `no document ${id}`); return d; }
function needFolder(id) {
  const f = store.folders.find(x => x.id === Number(id));
  if (!f) throw fail(404, `no folder ${id}`);
  return f;
}
const findByName = (parentId, name) => store.documents.find(d => d.parentId === parentId && same(d.name, name));
const cleanName = n => path.basename(String(n || '').replace(/\\/g, '/')).replace(/[<>:"|?*\x00-\x1f]/g, ' ').trim();
const docInfo = d => ({ id: d.id, name: d.name, parentId: d.parentId, size: fs.statSync(docFile(d)).size, canViewMetadata: d.canViewMetadata });

// Store bytes under name in a folder: a name taken there fails (409) unless overwrite.
function putDoc(name, parentId, data, overwrite) {
  name = cleanName(name);
  if (!name) throw fail(400, 'no file name');
  parentId = needFolder(parentId == null || parentId === '' ? 1 : parentId).id;
  let d = findByName(parentId, name);
  if (d && !overwrite) throw fail(409, `A document named "${name}" already exists in folder ${parentId}`);
  if (!d) { d = { id: store.nextId++, name, parentId, canViewMetadata: true }; store.documents.push(d); }
  fs.mkdirSync(path.dirname(docFile(d)), { recursive: true });
  fs.writeFileSync(docFile(d), data);
  saveIndex();
  log('stored', d.id, name, 'in folder', parentId);
  return d;
}

// ---- helpers for the add-in side ----
const shareLink = d => `${base}/share/view/${d.id}`;
const links = docs => docs.map(d => ({ name: d.name, shareViewLink: shareLink(d) }));
const txId = q => q.get('transactionId') || crypto.randomUUID();

// Copy to $HOME/.otcoresettings/<user>/<doc>/<name>; report it in the Windows-like form.
function cacheCopy(d) {
  const home = os.homedir();
  const dest = path.join(home, '.otcoresettings', String(store.userId), String(d.id), d.name);
  fs.mkdirSync(path.dirname(dest), { recursive: true });
  fs.copyFileSync(docFile(d), dest);
  return `${home}/.otcoresettings\\${store.userId}\\${d.id}\\${d.name}`;
}

// Copies in a fresh folder under the temp folder (a clashing name gets its id in front).
function tempCopies(docs) {
  const dir = fs.mkdtempSync(path.join(os.tmpdir(), 'trayapp-'));
  return docs.map(d => {
    let p = path.join(dir, d.name);
    if (fs.existsSync(p)) p = path.join(dir, `${d.id}-${d.name}`);
    fs.copyFileSync(docFile(d), p);
    return p;
  });
}

// Payloads arrive as object, JSON text, or an array holding one JSON string.
function parsePayload(p) {
  if (Array.isArray(p) && p.length === 1 && typeof p[0] === 'string') p = p[0];
  if (typeof p === 'string') { try { p = JSON.parse(p); } catch (e) { /* keep text */ } }
  return p;
}

// fileInfos: array (of objects, JSON strings or ids), {"<id>": {...}}, one object, or JSON text of those.
function docsOf(infos) {
  infos = parsePayload(infos);
  let list = [];
  if (Array.isArray(infos)) list = infos;
  else if (infos && typeof infos === 'object') list = infos.id != null ? [infos] : Object.values(infos);
  else if (infos != null) list = [infos];
  return list.map(parsePayload).map(x => getDoc(x && typeof x === 'object' ? x.id : x)).filter(Boolean);
}
const idsOf = q => (q.get('ids') || q.get('id') || '').split(',').filter(Boolean).map(needDoc);

// ---- socket.io ----
let office, notification;
function broadcast(event, payload) {
  const sockets = Object.keys(office.connected).length;
  office.emit(event, payload);
  log('emit', event, 'to', sockets, 'socket(s)', JSON.stringify(payload));
  return { event, payload, sockets };
}

function setupSockets(io) {
  office = io.of('/officeService');
  notification = io.of('/notification');
  notification.on('connection', s => {
    log('/notification connected', s.id);
    s.on('disconnect', r => log(s.id, 'disconnected', r));
  });
  office.on('connection', s => {
    log('/officeService connected', s.id);
    s.on('disconnect', r => log(s.id, 'disconnected', r));
    const on = (ev, fn) => s.on(ev, (payload) => {
      try { fn(parsePayload(payload) || {}); } catch (e) { log(ev, 'failed:', e.message); }
    });
    on('DoDownload', p => {
      const filePaths = tempCopies(docsOf(p.fileInfos));
      s.emit('FilesDownloaded', { transactionId: p.transactionId, filePaths });
      log('FilesDownloaded', JSON.stringify(filePaths));
    });
    on('DoGetShareLinks', p => {
      const reply = { transactionId: p.transactionId, links: links(docsOf(p.fileInfos)) };
      s.emit('LinksCreated', reply);
      log('LinksCreated', JSON.stringify(reply));
    });
    on('UploadFiles', p => {
      const files = parsePayload(p.FileArray) || [];
      const documents = files.map(f => docInfo(putDoc(f.FileName || f.FilePath, (f.MetaData || {}).ParentId,
        fs.readFileSync(f.FilePath), f.CollisionStrategy === 'overwrite')));
      s.emit('UploadComplete', { documents });
    });
    for (const ev of ['OpenDone', 'Finish']) on(ev, p => log(ev, JSON.stringify(p)));
  });
}

// ---- HTTP ----
function readBody(req) {
  return new Promise((resolve, reject) => {
    const chunks = [];
    req.on('data', c => chunks.push(c)).on('end', () => resolve(Buffer.concat(chunks))).on('error', reject);
  });
}
async function readJson(req) {
  const b = (await readBody(req)).toString('utf8').trim();
  try { return b ? JSON.parse(b) : {}; } catch (e) { throw fail(400, 'body is not JSON'); }
}
function readMultipart(req) {
  return new Promise((resolve, reject) => {
    const fields = {}, files = [];
    let bb;
    try { bb = Busboy({ headers: req.headers }); } catch (e) { return reject(fail(400, e.message)); }
    bb.on('field', (name, value) => { fields[name] = value; });
    bb.on('file', (name, stream, info) => {
      const chunks = [];
      stream.on('data', c => chunks.push(c));
      stream.on('end', () => files.push({ name, filename: info.filename, data: Buffer.concat(chunks) }));
    });
    bb.on('close', () => resolve({ fields, files }));
    bb.on('error', e => reject(fail(400, e.message)));
    req.pipe(bb);
  });
}

function send(res, status, body, type, headers) {
  if (type === undefined) { type = 'application/json'; body = JSON.stringify(body); }
  res.writeHead(status, Object.assign({ 'Content-Type': type }, headers));
  res.end(body);
}
const text = (res, s) => send(res, 200, s, 'text/plain; charset=utf-8');
const page = (res, file) => send(res, 200, fs.readFileSync(path.join(pagesDir, file)), 'text/html; charset=utf-8');

// Pending saves (see the RULE above): {name, transactionId}.
const pendingSaves = [];
function okToSave(d, transactionId) {
  return broadcast('OKToSave', { transactionId, tempPath: os.tmpdir(), latestPath: cacheCopy(d) });
}

// Statuses the next session checks / logins / server address requests answer (POST /stub/session), then 200.
const sessionQueue = { check: [], login: [], serverUrl: [] };

const config = {
  serverUrl: base, signinUrl: SIGNIN, openFileUrl: LANDING, saveFileUrl: LANDING, outlookLandingPageUrl: LANDING,
};

async function route(req, res, url) {
  const p = url.pathname.replace(/\/{2,}/g, '/');
  const q = url.searchParams;
  let m;

  // config and session
  if ((m = p.match(/^\/api\/v1\/config\/(\w+)$/)) && config[m[1]]) {
    const s = m[1] === 'serverUrl' && sessionQueue.serverUrl.shift();
    return s ? send(res, s, { message: `stand-in server address: ${s}` }) : text(res, config[m[1]]);
  }
  if (p === '/api/v1/sessionService/checkUpdateSession') {
    const s = sessionQueue.check.shift() || 200;
    return send(res, s, s < 300 ? { valid: true, userId: store.userId } : { message: `stand-in session check: ${s}` });
  }
  if (p === '/api/v1/sessionService/login') {
    await readBody(req);
    const s = sessionQueue.login.shift() || 200;
    return send(res, s, s < 300 ? { loggedIn: true, userId: store.userId } : { message: `stand-in login: ${s}` });
  }
  if (p === '/api/v1/sessionService/session') {
    return send(res, 200, { token: `Bearer stand-in-${store.userId}`, clientId: 'stand-in', user: JSON.stringify({ id: store.userId, name: 'Stand-in User' }) });
  }
  if ((m = p.match(/^\/api\/v1\/users\/?(\d*)$/))) {
    if (m[1] && Number(m[1]) !== store.userId) return send(res, 403, { message: 'unknown user' });
    return send(res, 200, { id: store.userId, name: 'Stand-in User' }, undefined, { authorization: `Bearer stand-in-${store.userId}-${Date.now()}` });
  }
  if (p.toLowerCase() === '/portal/testappflag') return send(res, 200, { allowApp: store.allowApp !== false });

  // documents and folders
  if ((m = p.match(/^\/api\/v1\/fileEntry\/(\d+)\/(\d*)$/))) {
    const d = needDoc(m[1]);
    return send(res, 200, { id: d.id, name: d.name, flags: { canViewMetadata: d.canViewMetadata !== false } });
  }
  if ((m = p.match(/^\/api\/v1\/folders\/(\d+)\/children$/))) {
    const f = store.folders.find(x => x.id === Number(m[1]));
    const name = q.get('fileName');
    if (name != null) {
      const d = f && findByName(f.id, cleanName(name));
      return d ? send(res, 200, docInfo(d)) : send(res, 404, { message: 'not found' });
    }
    if (!f) throw fail(404, `no folder ${m[1]}`);
    return send(res, 200, {
      folders: store.folders.filter(x => x.parentId === f.id),
      documents: store.documents.filter(d => d.parentId === f.id).map(docInfo),
    });
  }
  if (p === '/api/v1/documents' && req.method === 'POST') {
    const { fields, files } = await readMultipart(req);
    if (!files.length) throw fail(400, 'no file part');
    const overwrite = fields.collisionStrategy === 'overwrite';
    const stored = files.map(f => putDoc(f.filename || f.name, fields.parentId, f.data, overwrite));
    for (const d of stored) {
      const i = pendingSaves.findIndex(s => same(s.name, d.name));
      if (i >= 0) okToSave(d, pendingSaves.splice(i, 1)[0].transactionId);
    }
    return send(res, 200, stored.length === 1 ? docInfo(stored[0]) : stored.map(docInfo));
  }
  if ((m = p.match(/^\/api\/v1\/documents\/(\d+)(\/contents)?$/))) {
    const d = needDoc(m[1]);
    if (!m[2]) return send(res, 200, docInfo(d));
    return send(res, 200, fs.readFileSync(docFile(d)), 'application/octet-stream',
      { 'Content-Disposition': `attachment; filename*=UTF-8''${encodeURIComponent(d.name)}` });
  }

  // page-choice requests (documented at the top)
  if (p === '/stub/store') {
    return send(res, 200, { userId: store.userId, folders: store.folders, documents: store.documents.map(docInfo) });
  }
  if (p === '/stub/session') {
    const left = Object.assign({}, sessionQueue);
    for (const k of ['check', 'login', 'serverUrl']) sessionQueue[k] = (q.get(k) || '').split(',').filter(Boolean).map(Number);
    return send(res, 200, left);
  }
  if (p === '/stub/open') {
    const d = needDoc(q.get('id'));
    const payload = { transactionId: txId(q), latestPath: cacheCopy(d), flags: { canViewMetadata: d.canViewMetadata !== false } };
    return send(res, 200, broadcast(q.get('edit') === '1' ? 'FileOpenedEdit' : 'FileOpened', payload));
  }
  if (p === '/stub/insert') {
    return send(res, 200, broadcast('FilesDownloaded', { transactionId: txId(q), filePaths: tempCopies(idsOf(q)) }));
  }
  if (p === '/stub/link') return send(res, 200, broadcast('LinksCreated', { transactionId: txId(q), links: links(idsOf(q)) }));
  if (p === '/stub/save') {
    const name = cleanName(q.get('name'));
    if (!name) throw fail(400, 'name is required');
    const parentId = needFolder(q.get('parentId') || 1).id;
    const overwriteFlag = q.get('overwrite') === '1';
    const option = { saveFileName: name, node: { node: { id: String(parentId) } }, overwriteFlag };
    const transactionId = txId(q);
    if (q.get('path')) {
      const d = putDoc(name, parentId, fs.readFileSync(q.get('path')), overwriteFlag);
      return send(res, 200, Object.assign(option, { document: docInfo(d), emitted: okToSave(d, transactionId) }));
    }
    pendingSaves.push({ name, transactionId });
    return send(res, 200, option);
  }
  if (p === '/stub/upload') {
    const body = await readJson(req);
    const parentId = q.get('parentId') || body.parentId;
    const files = (body.files || []).map(f => ({ file: f.FilePath, name: f.FileName || f.FilePath }))
      .concat((body.paths || []).map(x => ({ file: x, name: x })));
    if (!files.length) throw fail(400, 'no files (body {paths:[...]} or {files:[{FilePath, FileName}]})');
    const overwrite = q.get('overwrite') === '1';
    for (const f of files) {
      if (!fs.existsSync(f.file)) throw fail(404, `no local file ${f.file}`);
      if (!overwrite && findByName(needFolder(parentId || 1).id, cleanName(f.name))) throw fail(409, `A document named "${cleanName(f.name)}" already exists`);
    }
    const docs = files.map(f => putDoc(f.name, parentId, fs.readFileSync(f.file), overwrite));
    const out = { documents: docs.map(docInfo) };
    if (q.get('link') === '1') Object.assign(out, broadcast('LinksCreated', { transactionId: txId(q), links: links(docs) }));
    return send(res, 200, out);
  }
  if (p === '/stub/oktoupload') {
    return send(res, 200, broadcast('OKToUpload', { parentId: String(needFolder(q.get('parentId') || 1).id), transactionId: txId(q) }));
  }
  if (p === '/stub/movecopy') {
    const target = needFolder(q.get('parentId')).id;
    const action = q.get('action') === 'copy' ? 'copy' : 'move';
    const docs = idsOf(q);
    for (const d of docs) {
      const clash = findByName(target, d.name);
      if (clash && clash !== d) throw fail(409, `A document named "${d.name}" already exists in folder ${target}`);
    }
    const result = docs.map(d => {
      if (action === 'copy') return putDoc(d.name, target, fs.readFileSync(docFile(d)), false);
      d.parentId = target;
      return d;
    });
    saveIndex();
    return send(res, 200, broadcast('MoveCopyComplete', { transactionId: txId(q), action, parentId: target, documents: result.map(docInfo) }));
  }
  if (p === '/stub/metadata') {
    const metadata = await readJson(req);
    const docs = idsOf(q);
    for (const d of docs) d.metadata = Object.assign(d.metadata || {}, metadata);
    saveIndex();
    return send(res, 200, broadcast('MetadataComplete', { resourceIDs: docs.map(d => String(d.id)), metadata }));
  }
  if (p === '/stub/flags' && q.has('allowApp')) {
    store.allowApp = !['0', 'false'].includes(q.get('allowApp'));
    saveIndex();
    return send(res, 200, { allowApp: store.allowApp });
  }
  if (p === '/stub/flags') {
    const d = needDoc(q.get('id'));
    d.canViewMetadata = !['0', 'false'].includes(q.get('canViewMetadata'));
    saveIndex();
    return send(res, 200, docInfo(d));
  }
  if (p === '/stub/notify') {
    const payload = { type: q.get('type') || 'trayApp.session.end' };
    const sockets = Object.keys(notification.connected).length;
    notification.emit('notification', payload);
    log('notification', payload.type, 'to', sockets, 'socket(s)');
    return send(res, 200, { event: 'notification', payload, sockets });
  }

  // pages
  if ((m = p.match(/^\/share\/view\/(\d+)$/))) {
    const d = needDoc(m[1]);
    return send(res, 200, `<!doctype html><title>${d.name}</title><p>Shared document ${d.id}: ` +
      `<a href="/api/v1/documents/${d.id}/contents">${d.name}</a></p>`, 'text/html; charset=utf-8');
  }
  if (p.startsWith(SIGNIN)) return send(res, 200, '<!doctype html><title>Sign in</title><p>Signed in (companion stand-in).</p>', 'text/html; charset=utf-8');
  if (p + '/' === LANDING || p.startsWith(LANDING)) {
    const sub = p.slice(LANDING.length).split('/')[0].toLowerCase();
    if (sub === '' || sub === 'index.html') return page(res, 'landing.html');
    if (['tags', 'share', 'comments', 'metadata'].includes(sub)) return page(res, 'generic.html');
  }
  throw fail(404, `not found: ${p}`);
}

loadStore();
const server = http.createServer((req, res) => {
  const url = new URL(base + req.url); // socket.io answers /socket.io/ itself
  log(req.method, req.url);
  route(req, res, url).catch(e => {
    log('error', req.method, req.url, e.status || 500, e.message);
    if (!res.headersSent) send(res, e.status || 500, e.message, 'text/plain; charset=utf-8');
  });
});
setupSockets(require('socket.io')(server, { serveClient: false }));
server.listen(port, host, () => log(`companion stand-in on ${host}:${port}, store ${storeDir}, user ${store.userId}`));
