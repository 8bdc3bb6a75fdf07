using System;
using System.Configuration;
using System.Messaging;

namespace Welbeza.QueueComponents
{
    /// <summary>
    /// Receives each message from the MSMQ queue named in App.config (QueuePath) and hands its body
    /// to ProcessMessage of the ALQueueComponent named there (QueueComponent).
    /// </summary>
    public class QueueListener
    {
        public static void Main(string[] args)
        {
            string str_QueuePath = ConfigurationManager.AppSettings["QueuePath"];
            ALQueueComponent objComponent = (ALQueueComponent)Activator.CreateInstance(Type.GetType(ConfigurationManager.AppSettings["QueueComponent"], true));
            MessageQueue objQueue = new MessageQueue(str_QueuePath);
            objQueue.Formatter = new XmlMessageFormatter(new Type[] { typeof(string) });
            Console.WriteLine("Listening on " + str_QueuePath);

            while (true)
            {
                try
                {
                    Message objMessage = objQueue.Receive();
                    objComponent.ProcessMessage((string)objMessage.Body);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("QueueListener: " + ex.Message);
                }
            }
        }
    }
}
