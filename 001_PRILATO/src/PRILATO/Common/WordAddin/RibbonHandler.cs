/*
 * Routes ribbon callbacks to handler objects by control id. RibbonHandlerManager's static
 * constructor scans the running add-in's assembly once, creates one instance of every concrete
 * RibbonHandlerBase subclass, and maps each of its RibbonIds to it. GetHandler then answers
 * lookups from that map. Handlers supply click and image logic and may override the enabled,
 * pressed and label defaults, and RefreshRibbon asks Word to re-query their controls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using NetOffice.OfficeApi;
using System.Runtime.CompilerServices;
using static PRILATO.Common.Utils.Logger;

namespace PRILATO.Common.WordAddin
{
    /// <summary>
    /// 功能区回调处理，为处理类基类
    /// </summary>
    abstract class RibbonHandlerBase
    {
        //处理Click事件
        public abstract void OnRibbonAction(NetOffice.OfficeApi.IRibbonControl control, bool? pressed = null);

        //处理图标
        public abstract Bitmap GetImage(NetOffice.OfficeApi.IRibbonControl control);
        //针对的id
        public abstract string[] RibbonIds { get; }

        #region 控件在特定条件下的行为切换

        /// <summary>
        /// The defaults are enabled, not pressed, and a null label, so subclasses override only
        /// what differs.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual bool GetEnabled(NetOffice.OfficeApi.IRibbonControl control)
        {
            return true;
        }

        

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual bool GetPressed(NetOffice.OfficeApi.IRibbonControl control)
        {
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual string GetLabel(NetOffice.OfficeApi.IRibbonControl control)
        {
            return null;
        }
        #endregion

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RefreshRibbon()
        {
            // Each id is invalidated in its own try block, so a failing control is logged and the
            // remaining ids are still refreshed.
            if (RibbonIds == null)
                return;
            foreach (var id in RibbonIds)
            {
                try
                {
                    WordAddinBase.Instance.RibbonUI.InvalidateControl(id);
                }
                //各种info contorl，button controll很可能会出现刷新错误（算是刷新过了），无法刷新的异常，这里把异常信息打印吧
                //InvalidateControl方法调用失败而已，功能区其它部分不会受任何影响
                catch (Exception ex)
                {
                    LogHelper.LogErrMsg(ex);
                }
            }
        }

    }

    /// <summary>
    /// 根据Ribbon Id 返回回调处理类，这种方式的好处在于一对一映射，一个类可以绑定多个Ribbonid，但一个id只能在一个类对应
    /// 方便处理方式，加入一个类后Assembly会反射查找，不用在手动添加绑定
    /// </summary>
    class RibbonHandlerManager
    {
        static Dictionary<string, RibbonHandlerBase> handlersDic ;

        [MethodImpl(MethodImplOptions.NoInlining)]
        static RibbonHandlerManager()
        {
            handlersDic = new Dictionary<string, RibbonHandlerBase>();
            // PRILATO.Common is a library of its own: the handlers sit in the running add-in's assembly.
            var ass = WordAddinBase.Instance?.GetType().Assembly ?? typeof(RibbonHandlerManager).Assembly;
            Type[] types;
            try
            {
                types = ass.GetTypes();
            }
            catch (System.Reflection.ReflectionTypeLoadException e)
            {
                // Where WPF is missing (Mono, where the tests run), the WPF types cannot load; the rest are scanned.
                types = e.Types.Where(t => t != null).ToArray();
            }
            foreach (var t in types)
            {
                if (!t.IsAbstract && t.IsSubclassOf(typeof(RibbonHandlerBase)))
                {
                    // CreateInstance by full name needs a public parameterless constructor, and
                    // one instance serves every id the handler lists.
                    RibbonHandlerBase handler = ass.CreateInstance(t.FullName) as RibbonHandlerBase;
                    foreach (var id in handler.RibbonIds)
                    {
                        // The indexer overwrites, so if two handlers claim the same id, the one
                        // met later in the type list wins.
                        handlersDic[id] = handler;
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static RibbonHandlerBase GetHandler(string ribbionId)
        {
            RibbonHandlerBase handler;
            // An unknown id leaves handler null, so callers get null rather than an exception.
            handlersDic.TryGetValue(ribbionId, out handler);
            return handler;
        }
    }
}
