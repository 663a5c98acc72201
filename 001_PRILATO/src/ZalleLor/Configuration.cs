using System.Collections.Generic;
using System.IO;
using System.Xml;
using PRILATO.Common.Utils;
using System;

namespace ZalleLor;

/// <summary>
/// Settings read once, on first use of the class, from Config/Config.xml beside the add-in DLL.
/// </summary>
public class Configuration
{
    /// <summary>
    /// Stays empty when the file is missing or cannot be read.
    /// </summary>
    public static List<Broker> Brokers = [];

    static Configuration()
    {
        string configPath = Path.Combine(PRILATO.Common.Utils.DllPathHelper.GetDllLocation(), "Config/Config.xml");
        if (File.Exists(configPath) == false)
        {
            return;
        }

        LoadConfig(configPath);
    }

    private static void LoadConfig(string path)
    {
        try
        {
            XmlDocument xd = new XmlDocument();
            // External resources such as DTDs are not fetched while loading.
            xd.XmlResolver = null;
            xd.Load(path);

            // This is an absolute path, so the root element must be Configuration.
            var list = xd.DocumentElement.SelectNodes("/Configuration/Brokers/Broker");

            // A failure stops loading silently. Brokers added before the failure stay in the list.
            foreach (XmlElement xe in list)
            {
                var broker = Parse(xe);
                Brokers.Add(broker);
            }
        }
        catch (Exception)
        {

        }

    }

    private static Broker Parse(XmlElement xe)
    {
        var broker = new Broker();
        // A missing attribute yields an empty string, not null.
        broker.ID = xe.GetAttribute("ID");
        broker.Name = xe.GetAttribute("Name");
        broker.Url = xe.GetAttribute("Url");
        return broker;
    }
}

public class Broker
{
    public string ID { get; set; }
    public string Name { get; set; }
    public string Url { get; set; }
}
