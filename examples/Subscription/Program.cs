using System;
using SolvoVio;

namespace Subscription
{
    /// <summary>
    /// Gets the subscription for the ids on the command line (subscription id, customer id,
    /// customer email) and prints its state, then sends a log message and prints the answer.
    /// The service's address is SubscriptionServiceUrl in Subscription.exe.config.
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            SubscriptionInfo subscription = new SubscriptionClient.SubscriptionClient().GetSubscription(args[0], args[1], args[2], Environment.MachineName, Environment.UserName);
            Console.WriteLine("State: " + subscription.state);
            Console.WriteLine("Reply status: " + subscription.replystatus);
            Console.WriteLine("Reply message: " + subscription.replymessage);

            LogMessage message = new LogMessage
            {
                ApplicationName = "Subscription example",
                SubscriptionId = args[0],
                CustomerId = args[1],
                Email = args[2],
                ComputerName = Environment.MachineName,
                UserName = Environment.UserName,
                LocalComputerTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                MessageType = "Info",
                Message = "Subscription state: " + subscription.state
            };
            Console.WriteLine("Log message answer: " + new SubscriptionClient.LogClient().SendLogMessage(message));
        }
    }
}
