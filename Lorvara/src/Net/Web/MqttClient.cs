/*
 * Puts MQTTnet's async client behind blocking calls: Connect builds options from the stored client
 * id and a parsed broker, Publish sends one message per call, and each call waits on its task
 * until it finishes. The library's disconnect notice is turned into the Disconnected event.
 */
using System;
using System.Threading;
using MQTTnet;
using MQTTnet.Protocol;

namespace Lorvara.Net.Web {
    public enum MqttQoS {
        AtMostOnce = 0,
        AtLeastOnce = 1,
        ExactlyOnce = 2,
    }

    /// <summary>
    /// A blocking MQTT client over MQTTnet. The broker is "host" or "host:port" (default 1883).
    /// </summary>
    public class MqttClient : IDisposable {
        private readonly string mClientId;
        private readonly IMqttClient mClient;

        public event Action<MqttClient> Disconnected;

        public MqttClient(string clientId) {
            mClientId = clientId;
            mClient = new MqttClientFactory().CreateMqttClient();
            // Raised only when an established session ends, so a failed connect attempt does not
            // fire Disconnected.
            mClient.DisconnectedAsync += e => {
                if (e.ClientWasConnected)
                    Disconnected?.Invoke(this);
                return System.Threading.Tasks.Task.CompletedTask;
            };
        }

        public void Connect(string broker) {
            var hp = HostnamePort.Parse(broker, 1883);
            // An existing session is closed first, so calling Connect again also switches brokers.
            if (mClient.IsConnected)
                mClient.DisconnectAsync().GetAwaiter().GetResult();
            var options = new MqttClientOptionsBuilder()
                .WithClientId(mClientId)
                .WithTcpServer(hp.Hostname, hp.Port)
                .Build();
            // GetResult rethrows the task's own exception rather than wrapping it in an
            // AggregateException.
            mClient.ConnectAsync(options, CancellationToken.None).GetAwaiter().GetResult();
        }

        public void Disconnect() {
            if (mClient.IsConnected)
                mClient.DisconnectAsync().GetAwaiter().GetResult();
        }

        public void Publish(string topic, string message, MqttQoS qos) {
            // The cast relies on MqttQoS values 0–2 matching MqttQualityOfServiceLevel's values.
            var msg = new MqttApplicationMessageBuilder()
                .WithTopic(topic)
                .WithPayload(message)
                .WithQualityOfServiceLevel((MqttQualityOfServiceLevel)qos)
                .Build();
            mClient.PublishAsync(msg, CancellationToken.None).GetAwaiter().GetResult();
        }

        public void Dispose() {
            mClient.Dispose();
        }
    }
}
