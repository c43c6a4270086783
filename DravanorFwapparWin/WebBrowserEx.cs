/*
 * Adds a NavigateError event to WebBrowser. When the control creates its event sink, a private
 * helper is connected to the browser's ActiveX object as a DWebBrowserEvents2 listener. The
 * browser calls the helper's NavigateError, which wraps the arguments, raises the public event
 * through the parent, and returns the handler's Cancel to the browser. The connection is dropped
 * when the sink is detached.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace DravanorFwapparWin
{
    /// <summary>
    /// NavigateError イベントを持つ WebBrowser
    /// ブラウザの DWebBrowserEvents2.NavigateError を受けて発行する
    /// </summary>
    public class WebBrowserEx : WebBrowser
    {
        private AxHost.ConnectionPointCookie m_cookie;
        private WebBrowserExEventHelper m_helper;

        /// <summary>
        /// ページの取得に失敗しました
        /// </summary>
        public event WebBrowserNavigateErrorEventHandler NavigateError;

        protected override void CreateSink()
        {
            // The base sink is created first so the standard WebBrowser events keep firing
            // alongside this extra connection.
            base.CreateSink();
            m_helper = new WebBrowserExEventHelper(this);
            m_cookie = new AxHost.ConnectionPointCookie(this.ActiveXInstance, m_helper, typeof(DWebBrowserEvents2));
        }

        protected override void DetachSink()
        {
            if (m_cookie != null)
            {
                // Nulling the cookie after disconnecting keeps a repeated detach from
                // disconnecting twice.
                m_cookie.Disconnect();
                m_cookie = null;
            }
            base.DetachSink();
        }

        protected virtual void OnNavigateError(WebBrowserNavigateErrorEventArgs e)
        {
            // With no subscribers the event is null, and the browser keeps its own cancel value.
            if (NavigateError != null)
            {
                NavigateError(this, e);
            }
        }

        /// <summary>
        /// ブラウザのイベントを受け取るクラス
        /// </summary>
        private class WebBrowserExEventHelper : StandardOleMarshalObject, DWebBrowserEvents2
        {
            private WebBrowserEx m_parent;

            public WebBrowserExEventHelper(WebBrowserEx parent)
            {
                m_parent = parent;
            }

            public void NavigateError(object pDisp, ref object url, ref object frame, ref object statusCode, ref bool cancel)
            {
                // The browser passes its arguments boxed as object, so each is unboxed into a
                // typed field.
                WebBrowserNavigateErrorEventArgs e = new WebBrowserNavigateErrorEventArgs((string)url, (string)frame, (int)statusCode, cancel);
                m_parent.OnNavigateError(e);
                // Copying Cancel back through the ref parameter lets a handler cancel the
                // browser's own handling of the error.
                cancel = e.Cancel;
            }
        }
    }

    /// <summary>
    /// ブラウザのイベント（NavigateError のみ）
    /// </summary>
    [ComImport, Guid("34A715A0-6587-11D0-924A-0020AFC7AC4D"),
    InterfaceType(ComInterfaceType.InterfaceIsIDispatch),
    TypeLibType(TypeLibTypeFlags.FHidden)]
    public interface DWebBrowserEvents2
    {
        /// <summary>
        /// The browser matches this call by dispatch id 271 rather than by member name or order, so
        /// declaring only this member is enough.
        /// </summary>
        [DispId(271)]
        void NavigateError(
            [In, MarshalAs(UnmanagedType.IDispatch)] object pDisp,
            [In] ref object URL,
            [In] ref object frame,
            [In] ref object statusCode,
            [In, Out] ref bool cancel);
    }

    public delegate void WebBrowserNavigateErrorEventHandler(object sender, WebBrowserNavigateErrorEventArgs e);

    /// <summary>
    /// NavigateError の引数
    /// </summary>
    public class WebBrowserNavigateErrorEventArgs : EventArgs
    {
        public WebBrowserNavigateErrorEventArgs(string url, string frame, int statusCode, bool cancel)
        {
            Url = url;
            Frame = frame;
            StatusCode = statusCode;
            Cancel = cancel;
        }

        public string Url { get; set; }
        public string Frame { get; set; }
        public int StatusCode { get; set; }
        /// <summary>
        /// The setter lets a handler change Cancel so the helper returns the new value to the
        /// browser.
        /// </summary>
        public bool Cancel { get; set; }
    }
}
