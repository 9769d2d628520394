// Stand-in for the OKX exchange's private WebSocket (ws://127.0.0.1:8443/ws/v5/private): checks
// each login's sign against the keys in okx-keys.json and answers as OKX does.
const crypto = require('crypto');
const { WebSocketServer } = require('ws');
const keys = require('./okx-keys.json');

const server = new WebSocketServer({ host: '127.0.0.1', port: 8443, path: '/ws/v5/private' });
server.on('listening', () => console.log('okx listening on 8443'));
server.on('connection', ws => {
  ws.on('message', data => {
    const req = JSON.parse(data);
    if (req.op !== 'login') return;
    const { apiKey, passphrase, timestamp, sign } = req.args[0];
    const key = keys[apiKey];
    const ok = key && key.passphrase === passphrase &&
      crypto.createHmac('sha256', key.secretKey).update(timestamp + 'GET/users/self/verify').digest('base64') === sign;
    console.log(`okx login ${apiKey} ${ok ? 'ok' : 'failed'}`);
    ws.send(JSON.stringify(ok ? { event: 'login', code: '0', msg: '' } : { event: 'error', code: '60009', msg: 'Login failed.' }));
  });
  ws.on('close', () => console.log('okx close'));
});
