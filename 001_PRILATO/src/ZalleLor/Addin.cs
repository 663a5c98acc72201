using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using static PRILATO.Common.Utils.Logger;
using ApplicationHelper = PRILATO.Common.Utils.ApplicationHelper;
using ZalleLor.Properties;
using NetOffice.WordApi;
using XBRLKernel;
using Application = NetOffice.WordApi.Application;
using WordHelper = PRILATO.Common.WordAddin.WordHelper;
using DocHelper = PRILATO.Common.WordAddin.WordHelper;
#nullable disable

namespace ZalleLor;

/// <summary>
/// COM-visible Word add-in. Ribbon buttons are enabled only for valid report documents.
/// </summary>
[ComVisible(true)]
[ClassInterface(ClassInterfaceType.AutoDual)]
public partial class Addin
{

    /// <summary>
    ///     Fires after the add-in is loaded
    /// </summary>
    /// <param name="Application">Reference to Word application</param>
    /// <param name="ConnectMode">Describes how the add-in is loaded</param>
    /// <param name="AddInInst">Reference the current add-in instance</param>
    /// <param name="custom">Reserved for future use</param>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Addin_OnConnection(object Application, NetOffice.Tools.ext_ConnectMode ConnectMode, object AddInInst, ref Array custom)
    {
        LogHelper.LogInfoMsg("Is64BitProcess = {0}\r\nOSVersion = {1}\r\nCurrentCulture = {2}", Environment.Is64BitProcess,
            Environment.OSVersion.VersionString, System.Globalization.CultureInfo.CurrentCulture.DisplayName);

        LogHelper.LogInfoMsg("Word Visible = {0}\r\nWord Version = {1}", ((_Application)this.Application).Visible.ToString(), ((_Application)this.Application).Version);

        // 设置 DLL 路径
        ApplicationHelper.SetDllPath();
        SetTaxonomyDirectory();

        IxlaLix.ReportSystem.WordAddinCommon.CommentsFunc.Register(this, CommentsPanelType);
        IxlaLix.ReportSystem.WordAddinCommon.CompareDocFunc.Register(this, ComparesPanelType);
        IxlaLix.ReportSystem.WordAddinCommon.DelesFunc.Register(this, DelesPanelType);

        // This can be null when Word starts without a document. The finally block releases the
        // wrapper even if UpdateRibbon throws.
        Document doc = DocHelper.TryGetActiveWordDocument(this.Application);
        if (doc != null)
        {
            try
            {
                UpdateRibbon(doc);
            }
            finally
            {
                doc.Dispose(false);
            }
        }

        // Events are attached after the explicit update above. That call covers the document
        // already open at load, and the events cover documents opened or created later.
        AttachAppEvents();

        // The service is set late-bound as the Object of AddInInst, the add-in's COMAddIn entry, where
        // other add-ins reach it through Application.COMAddIns.
        AddInInst.GetType().InvokeMember("Object",
            System.Reflection.BindingFlags.SetProperty, null, AddInInst,
            [new RefreshRibbonService(this)]);
    }

    /// <summary>
    /// Load image for a ribbon button by its id
    /// 加载按钮的图标
    /// </summary>
    /// <param name="control">Reference to button</param>
    /// <returns>Bitmap instance as image of the button</returns>
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public Bitmap GetImage1(object control)
    {
        // Unknown ids and failed casts return null, so the button shows no image. Each call
        // creates a new Bitmap.
        NetOffice.OfficeApi.IRibbonControl ctrl = null;
        try
        {
            ctrl = (NetOffice.OfficeApi.IRibbonControl)control;

            switch (ctrl.Id)
            {
                case "Btn_Send":
                    return new Bitmap(Resources.Send);
                case "Btn_Connect":
                    return new Bitmap(Resources.Connect);
            }
        }
        catch
        {
        }
        return null;
    }

    /// <summary>
    /// Returns whether the GarteLix add-in is connected. The ProgId depends on process bitness.
    /// Returns false when the add-in is absent or the lookup throws.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool IsGarteLixAddInInstalled()
    {
        bool result = false;
        string progId = "GarteLix.Addin";
        if (Environment.Is64BitProcess)
            progId = "GarteLix.Addin.v2.X64";
        try
        {
            using var addins = this.Application.COMAddIns;
            foreach (var item in addins)
                if (item.ProgId == progId)
                {
                    result = item.Connect;
                    break;
                }
        }
        catch
        {
        }
        return result;
    }
}
