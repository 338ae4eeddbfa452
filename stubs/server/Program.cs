// Stand-in servers for the client: each answers from a data folder that the user names, only on 127.0.0.1
// and the port given on the command line.
public static class Program
{
    const string Usage = "usage: dotnet Server.dll <kind> --port N [--data DIR]\n  kinds: asset (the asset-information server), vms (the video management server), collab (the collaboration server)";

    public static int Main(string[] args)
    {
        if (args.Length == 0)
        {
            Console.Error.WriteLine(Usage);
            return 2;
        }
        int port = 0;
        string data = ".";
        for (int i = 1; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--port") port = int.Parse(args[i + 1]);
            else if (args[i] == "--data") data = Path.GetFullPath(args[i + 1]);
        }
        switch (args[0])
        {
            case "asset": return AssetServer.Run(port, data);
            case "vms": return VideoServer.Run(port, data);
            case "collab": return CollabServer.Run(port, data);
            default:
                Console.Error.WriteLine(Usage);
                return 2;
        }
    }
}
