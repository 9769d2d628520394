// Stand-in for the Google Cloud Pub/Sub server: in memory, each message delivered once.
const grpc = require('@grpc/grpc-js'), { status } = grpc;
const v1 = grpc.loadPackageDefinition(require('@grpc/proto-loader').loadSync('google/pubsub/v1/pubsub.proto', {
  includeDirs: [require('path').dirname(require.resolve('google-proto-files/package.json'))], defaults: true })).google.pubsub.v1;
const subs = {}, empty = (call, cb) => cb(null, {});
const flush = s => { const [call] = s.calls; if (call && s.queue.length) call.write({ receivedMessages: s.queue.splice(0) }); };
let ids = 0, server = new grpc.Server();
server.addService(v1.Publisher.service, {
  Publish: ({ request: { topic, messages } }, cb) => cb(null, { messageIds: messages.map(m => {
    const messageId = String(++ids);
    console.log(topic, m.data.toString());
    for (const s of Object.values(subs)) if (s.topic === topic) s.queue.push({ ackId: messageId, message: { ...m, messageId } }), flush(s);
    return messageId;
  }) })
});
server.addService(v1.Subscriber.service, {
  CreateSubscription({ request }, cb) {
    if (subs[request.name]) return cb({ code: status.ALREADY_EXISTS });
    subs[request.name] = { topic: request.topic, queue: [], calls: new Set() };
    cb(null, request);
  },
  Pull: ({ request }, cb) => cb(null, { receivedMessages: subs[request.subscription].queue.splice(0, request.maxMessages) }),
  Acknowledge: empty, ModifyAckDeadline: empty,
  StreamingPull(call) {
    let s;
    const drop = () => s && s.calls.delete(call);
    call.on('data', req => {
      if (!s && !(s = subs[req.subscription])) return call.emit('error', { code: status.NOT_FOUND });
      s.calls.add(call), call.write({}), flush(s);
    });
    call.on('cancelled', drop).on('end', () => (drop(), call.end()));
  }
});
const host = process.env.PUBSUB_EMULATOR_HOST || '127.0.0.1:8085';
server.bindAsync(host, grpc.ServerCredentials.createInsecure(), e => console.log(e || `pubsub listening on ${host}`));
