using System.Collections.Generic;
using System.IO;
using System.Xml;
using PRILATO.Common.Utils;
using System;

namespace ZalleLor;

/// <summary>
/// Settings read once, on first use of the class, from DorvaVelConfig.xml beside the program.
/// </summary>
public partial class Configuration
{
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

public partial class Broker
{
}
