/*
 * Exposes the inherited add-in class as a COM add-in, adding only registration attributes and an
 * embedded ribbon resource name; all behavior comes from the base.
 */
using ZalleLor;
using System;
using NetOffice.Tools;
using System.Runtime.InteropServices;
using Word = NetOffice.WordApi;
using XBRL = XBRLKernel;
using NetOffice.WordApi.Enums;
namespace ZalleLor_x64
{
    /// <summary>
    /// Registration goes under the current user with this ProgId and Guid.
    /// </summary>
    [ProgId("DorvaVel360.AddIn.x64"), Guid("F1D6A218-41F8-41A7-A966-52826AB4511D")]
    [COMAddin("Dorvavel360_AddIn_x64", "督导助手", 3)]
    [RegistryLocation(NetOffice.Tools.RegistrySaveLocation.InstallScopeCurrentUser)]
    [CustomUI(@"ZalleLor_x64.Ribbon.xml")]
    public class Addin : ZalleLor.Addin
    {
    }
}
