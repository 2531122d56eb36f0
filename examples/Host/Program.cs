using System;
using System.IO;
using EldaBex;

/// <summary>
/// The host program's part: it creates ComStarter (a COM host gets it through COM), calls Init,
/// Login and ShowBrowserStr with the two XML files named on the command line, prints the output
/// and disposes. "{examples}" in the browser_param stands for the folder that file is in.
/// </summary>
static class Program
{
    [STAThread]
    static int Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.Error.WriteLine("usage: Host <initialize.xml> <browser_param.xml> [userId]");
            return 2;
        }
        string folder = new Uri(Path.GetFullPath(Path.GetDirectoryName(Path.GetFullPath(args[1])))).AbsoluteUri;
        var starter = new ComStarter();
        starter.Init(File.ReadAllText(args[0]));
        starter.Login(args.Length > 2 ? args[2] : "4015");
        starter.ShowBrowserStr(File.ReadAllText(args[1]).Replace("{examples}", folder), out string output);
        Console.WriteLine(output);
        starter.Dispose();
        return 0;
    }
}
