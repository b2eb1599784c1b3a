// Replaces HslCommunication's MQTT client, which no registry serves: only what MqttController calls,
// written from its callers and handing on to MQTTnet. A failure is an OperateResult, never a throw.
using System;
using System.Buffers;
using System.Threading.Tasks;
using MQTTnet;

namespace HslCommunication
{
    public class OperateResult
    {
        public bool IsSuccess { get; set; }
        public string Message { get; set; }
    }
}

namespace HslCommunication.MQTT
{
    public enum MqttQualityOfServiceLevel { AtMostOnce, AtLeastOnce, ExactlyOnce }

    public class MqttConnectionOptions
    {
        public string ClientId { get; set; }
        public string IpAddress { get; set; }
    }

    public class MqttApplicationMessage
    {
        public string Topic { get; set; }
        public MqttQualityOfServiceLevel QualityOfServiceLevel { get; set; }
        public byte[] Payload { get; set; }
    }

    public delegate void MqttMessageReceiveDelegate(MqttClient client, string topic, byte[] payload);

    public class MqttClient
    {
        readonly MqttConnectionOptions options;
        readonly IMqttClient client = new MqttClientFactory().CreateMqttClient();

        public event MqttMessageReceiveDelegate OnMqttMessageReceived;

        public MqttClient(MqttConnectionOptions options)
        {
            this.options = options;
            client.ApplicationMessageReceivedAsync += e =>
            {
                OnMqttMessageReceived?.Invoke(this, e.ApplicationMessage.Topic, e.ApplicationMessage.Payload.ToArray());
                return Task.CompletedTask;
            };
        }

        /// <summary>
        /// The port is fixed at 1883 here, while HslCommunication's MqttConnectionOptions has a
        /// Port property that defaults to 1883.
        /// </summary>
        public OperateResult ConnectServer() => Run(() => client.ConnectAsync(
            new MqttClientOptionsBuilder().WithTcpServer(options.IpAddress, 1883).WithClientId(options.ClientId).Build()));

        public OperateResult ConnectClose() => Run(() => client.DisconnectAsync());

        public OperateResult SubscribeMessage(string topic) => Run(() => client.SubscribeAsync(topic));

        public OperateResult PublishMessage(MqttApplicationMessage message) => Run(() => client.PublishAsync(
            new MqttApplicationMessageBuilder().WithTopic(message.Topic).WithPayload(message.Payload)
                .WithQualityOfServiceLevel((MQTTnet.Protocol.MqttQualityOfServiceLevel)message.QualityOfServiceLevel).Build()));

        static OperateResult Run(Func<Task> call)
        {
            try
            {
                call().GetAwaiter().GetResult();
                return new OperateResult { IsSuccess = true };
            }
            catch (Exception e)
            {
                return new OperateResult { Message = e.Message };
            }
        }
    }
}
