/*
 * Connects the packer to Pub/Sub. Listen makes sure the packer has its own subscription on the
 * client topic, then starts a subscriber that logs and acknowledges every message. Send publishes
 * text to the server topic. Every builder here uses EmulatorOrProduction, so a
 * PUBSUB_EMULATOR_HOST setting routes the traffic to that host.
 */
using Google.Api.Gax;
using Google.Cloud.PubSub.V1;
using Grpc.Core;
using System.Threading.Tasks;

namespace fenteTo
{
    /// <summary>
    /// The packer's channel: it listens on topic clientQ and sends to topic serverQ.
    /// </summary>
    public class ClsChannel
    {
        Task<PublisherClient> publisher;

        internal async Task Listen()
        {
            // There is one subscription per packer id, for example clientQ-P1 for packer P1, so
            // each packer receives every client message instead of sharing them with other
            // packers.
            Global.subscriptionId = $"{Global.topicClient}-{Global.auth.packerId}";
            var subscription = SubscriptionName.FromProjectSubscription(Global.projectId, Global.subscriptionId);
            var api = await new SubscriberServiceApiClientBuilder { EmulatorDetection = EmulatorDetection.EmulatorOrProduction }.BuildAsync();
            try
            {
                // AlreadyExists is ignored, so a restart reuses the subscription and any messages
                // still held in it.
                await api.CreateSubscriptionAsync(subscription, TopicName.FromProjectTopic(Global.projectId, Global.topicClient), pushConfig: null, ackDeadlineSeconds: 60);
            }
            catch (RpcException ex) when (ex.StatusCode == StatusCode.AlreadyExists)
            {
            }

            var subscriber = await new SubscriberClientBuilder { SubscriptionName = subscription, EmulatorDetection = EmulatorDetection.EmulatorOrProduction }.BuildAsync();
            var listening = subscriber.StartAsync((msg, ct) =>
            {
                Global.AddInfo("Receive " + msg.Data.ToStringUtf8());
                return Task.FromResult(SubscriberClient.Reply.Ack);
            });
            // StartAsync's task ends only when the subscriber stops. It is not awaited, so Listen
            // returns at once, and a stop that happens while KEEP_CHANNEL is false is reported as
            // an error.
            _ = listening.ContinueWith(t =>
            {
                if (Global.KEEP_CHANNEL == false) Global.Error("Channel closed.");
            });
            Global.AddInfo("Listen " + Global.subscriptionId);
        }

        internal async Task Send(string text)
        {
            // Built on the first call; calls made together share it.
            publisher ??= new PublisherClientBuilder { TopicName = TopicName.FromProjectTopic(Global.projectId, Global.topicServer), EmulatorDetection = EmulatorDetection.EmulatorOrProduction }.BuildAsync();
            await (await publisher).PublishAsync(text);
        }
    }
}
