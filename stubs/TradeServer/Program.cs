// 交易服务器的替身（stand-in）的启动程序：TradeServer 端口...
using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace TradeServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("Usage: TradeServer <port> [port...]");
                return;
            }
            new Server(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "traders.txt"), args.Select(int.Parse)).Start();
            Console.WriteLine("TradeServer listening on 127.0.0.1:" + string.Join(", ", args));
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
