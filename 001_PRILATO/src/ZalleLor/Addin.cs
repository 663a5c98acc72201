using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using PRILATO.Common.Utils.Logger;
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
/// COM-visible Word add-in. Ribbon buttons are enabled only for valid report documents, and its tab
/// is activated only when the GarteLix add-in is not connected.
/// </summary>
[ComVisible(true)]
[ClassInterface(ClassInterfaceType.AutoDual)]
public class Addin : PRILATO.Common.WordAddin.WordAddinBase
{


    [MethodImpl(MethodImplOptions.NoInlining)]
    public Addin()
    {
        OnConnection += Addin_OnConnection;
    }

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

        CommentsFunc.Register(this);
        CompareDocFunc.Register(this);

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

        // Application here is the object parameter, not this.Application. The property is set
        // late-bound on AddInInst, the add-in's COM instance, by name.
        Application.GetType().InvokeMember("RefreshRibbonService",
            System.Reflection.BindingFlags.SetProperty, null, AddInInst,
            [new RefreshRibbonService(this)]);
    }

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void AttachAppEvents()
    {
        Application.DocumentOpenEvent += Application_DocumentOpenEvent;
        Application.NewDocumentEvent += Application_NewDocumentEvent;
    }

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void DetattachAppEvents()
    {
        Application.DocumentOpenEvent -= Application_DocumentOpenEvent;
        Application.NewDocumentEvent -= Application_NewDocumentEvent;
    }

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void Application_DocumentOpenEvent(Document wordDoc)
    {
        // The handler owns the event's document wrapper and releases it after updating the ribbon.
        using (wordDoc)
        {
            UpdateRibbon(wordDoc);
        }
    }

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void Application_NewDocumentEvent(Document wordDoc)
    {
        using (wordDoc)
        {
            UpdateRibbon(wordDoc);
        }
    }

    /// <summary>
    ///     Fires before the add-in is unloaded
    /// </summary>
    /// <param name="RemoveMode">Describes how the add-in is unloaded</param>
    /// <param name="custom">Reserved for future use</param>
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void Addin_OnDisconnection(NetOffice.Tools.ext_DisconnectMode RemoveMode, ref Array custom)
    {
        DetattachAppEvents();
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

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void SetTaxonomyDirectory()
    {
        // The taxonomy folder is expected beside the add-in DLL.
        string s =
            System.IO.Path.Combine(PRILATO.Common.Utils.DllPathHelper.GetDllLocation(), "Taxonomy");
        try
        {
            XbrlUtilities.SetTaxonomyDirectory(s);
            LogHelper.LogInfoMsg("设置文档目录 {0} 成功！", s);
        }
        catch (Exception ex)
        {
            // The failure is only logged, so connection continues without a taxonomy directory.
            LogHelper.LogErrMsg(ex, "设置文档目录 {0} 失败！", s);
        }
    }


    /// <summary>
    ///     点击报错按钮
    /// </summary>
    /// <param name="control">Reference to button</param>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Btn_Connect_Click(NetOffice.OfficeApi.IRibbonControl control)
    {
        var window = new ContactWindow();
        window.ShowDialog();
    }
    /// <summary>
    ///     点击发送按钮
    /// </summary>
    /// <param name="control">Reference to button</param>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Btn_Send_Click(NetOffice.OfficeApi.IRibbonControl control)
    {
        try
        {
            // GetHostingDoc can return null when the control has no hosting document. In that case
            // nothing is sent.
            using var docWrapper = WordHelper.GetHostingDoc(this.Application, control);
            if (docWrapper != null)
                SendReportFunc.Send(docWrapper);
        }
        catch (Exception ex)
        {
            LogHelper.LogErrMsg(ex);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Btn_FinancialIndicator_Click(NetOffice.OfficeApi.IRibbonControl control)
    {
        try
        {
            using var docWrapper = WordHelper.GetHostingDoc(this.Application, control);
            if (docWrapper == null) return;
            // 财务指标计算
            var dlgFinancialIndicatorCal = new DlgFinancialIndicatorCal(docWrapper);
            dlgFinancialIndicatorCal.ShowDialog();
        }
        catch (Exception ex)
        {
            LogHelper.LogErrMsg(ex);
        }
    }

    #region Comments


    /// <summary>
    ///     Adds a new comment to the hosting document
    /// </summary>
    /// <param name="control">Identifies the control</param>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Btn_AddComment_Click(NetOffice.OfficeApi.IRibbonControl control)
    {
        try
        {
            using var docWrapper = WordHelper.GetHostingDoc(this.Application, control);
            if (docWrapper == null) return;
            // Screen updates are paused while the comment is inserted. The finally block turns
            // them back on at every exit, including the early return and exceptions.
            this.Application.ScreenUpdating = false;
            CommentsFunc.AddNewComment(docWrapper);

        }
        catch (Exception ex)
        {
            LogHelper.LogErrMsg(ex);
        }
        finally
        {
            this.Application.ScreenUpdating = true;
        }
    }

    /// <summary>
    ///     Toggle show comments pane
    /// </summary>
    /// <param name="control">Identifies the control</param>
    /// <param name="pressed">For toggle buttons, true if the toggle button is pressed</param>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Btn_ShowComments_Click(NetOffice.OfficeApi.IRibbonControl control, bool pressed)
    {
        try
        {
            using var docWrapper = WordHelper.GetHostingDoc(this.Application, control);
            if (docWrapper != null)
                CommentsFunc.Update(docWrapper, pressed);
        }
        catch (Exception ex)
        {
            LogHelper.LogErrMsg(ex);
        }
    }

    #endregion

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Btn_Compare_Click(NetOffice.OfficeApi.IRibbonControl control)
    {
        try
        {
            // This uses the active document, not the control's hosting document. A null result is
            // passed to Compare unchanged; using accepts null.
            using var doc = DocHelper.TryGetActiveWordDocument(Application);
            CompareDocFunc.Compare(doc);

        }
        catch (Exception ex)
        {
            LogHelper.LogErrMsg(ex);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateRibbon(Document wordDoc)
    {
        // RibbonUI is null until the ribbon has loaded. Invalidate makes Office query every
        // callback again, including GetTabButtonEnable.
        if (RibbonUI != null)
        {
            RibbonUI.Invalidate();

            try
            {
                if (wordDoc != null)
                {
                    var dcext = IxlaLix.ReportSystem.WordAddinCommon.DocumentContext.GetContext(wordDoc);
                    if (dcext != null && dcext.IsReport)
                    {
                        //如果是报表文档，且虎报未开启，那么开启本工具的相关选项卡
                        if (!IsGarteLixAddInInstalled())
                        {
                            RibbonUI.ActivateTab("TabAddins");
                        }
                    }
                }
            }
            catch
            {
                // Any failure while reading the document context is logged as a format error and
                // swallowed.
                LogHelper.LogErrMsg(new Exception("文件格式不正确"));
            }
        }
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

    /// <summary>
    /// 获取按钮能否使用的状态
    /// </summary>
    /// <param name="control">Reference of Button</param>
    /// <returns>return state value</returns>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool GetTabButtonEnable(NetOffice.OfficeApi.IRibbonControl control)
    {
        try
        {
            // Rule check is enabled only for Regular reports. The DocumentContext check runs
            // first, and DocumentInfo is the fallback when it does not apply.
            if (control.Id == "Btn_RuleCheck")
            {
                using var doc = WordHelper.GetHostingDoc(this.Application, control);
                if (doc != null)
                {
                    //如果虎报存在，则使用虎报的逻辑进行判断，以免出现虎报和本工具共同开启，而导致editers部件等相关内容异常的问题
                    var dcext = IxlaLix.ReportSystem.WordAddinCommon.DocumentContext.GetContext(doc);
                    // A null context throws here, and the catch then reports the button as
                    // disabled.
                    if (dcext.IsReport && dcext.ReportConfig != null && IxlaLix.ReportSystem.WordAddinCommon.XbrlUtils0.IsValidReport(doc))
                    {
                        return (dcext.ReportConfig.Type == PRILATO.Common.ReportType.Regular);
                    }

                    var d = GarteLix.Addin.DocumentInfo.Get(doc);
                    return (d.IsReport && d.Config.Type == PRILATO.Common.ReportType.Regular);
                }
                else
                {
                    return false;
                }
            }
            else if (
                control.Id == "Btn_FinancialIndicatorCal"
                || control.Id == "Btn_ShowComments"
                || control.Id == "Btn_AddComment")
            {
                using var doc = WordHelper.GetHostingDoc(this.Application, control);
                if (doc != null)
                {
                    //如果虎报存在，则使用虎报的逻辑进行判断，以免出现虎报和本工具共同开启，而导致editers部件等相关内容异常的问题
                    var dcext = IxlaLix.ReportSystem.WordAddinCommon.DocumentContext.GetContext(doc);
                    // These buttons need a report document that also passes IsValidReport.
                    return (dcext.IsReport && IxlaLix.ReportSystem.WordAddinCommon.XbrlUtils0.IsValidReport(doc));
                }
                else
                {
                    return false;
                }
            }
            else
            {
                // Control ids not listed above are always disabled.
                return false;
            }
        }
        catch (Exception ex)
        {
            LogHelper.LogErrMsg(ex);
            return false;
        }
    }

    /// <summary>
    /// 获取批注面板按钮是否激活的状态
    /// </summary>
    /// <param name="control">Reference of Button</param>
    /// <returns>return state value</returns>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool GetShowCommentsPressed(NetOffice.OfficeApi.IRibbonControl control)
    {
        // The hosting document can be null here and is passed on unchanged. There is no catch in
        // this callback.
        using var doc = WordHelper.GetHostingDoc(this.Application, control);
        return CommentsFunc.IsShowingTaskPane(doc);
    }
}
