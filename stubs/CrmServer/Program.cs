// A stand-in for the CRM 3.0 web services: starts the server until the process is stopped.
namespace CrmStandIn
{
  using System;
  using System.Threading;

  public static class Program
  {
    public static int Main(string[] args)
    {
      if (args.Length != 3)
      {
        Console.Error.WriteLine("Usage: CrmServer.exe <prefix, such as http://127.0.0.1:5555/> <login> <password>");
        return 2;
      }

      var server = new CrmServer(args[0], args[1], args[2]);
      server.Start();
      Console.WriteLine("CRM 3.0 stand-in listening on {0}mscrmservices/2006/", args[0]);
      Thread.Sleep(Timeout.Infinite);
      return 0;
    }
  }
}
