/*
 * Shows a web page in a form that resizes itself to the page and takes the page title as its
 * caption. Setting NavigateUrl only records the address and marks a navigation as pending. Making
 * the form visible runs the pending navigation, and the browser's DocumentCompleted handler clears
 * the pending mark. Closing only hides the form, so one instance can be shown again for later
 * addresses.
 */
namespace jalvivik.client.controls.form
{
    using System;
    using System.Drawing;
    using System.ComponentModel;
    using System.Windows.Forms;

    public class BrowserForm : Form
    {
        public BrowserForm()
        {
            InitializeComponent();
        }

        public BrowserForm(string url): this()
        {
            NavigateUrl = url;
        }

        public string NavigateUrl
        {
            get { return _NavigateUrl; }
            set
            {
                if(string.IsNullOrEmpty(value))
                {
                    // Null or empty input throws, and the earlier address and pending flag are
                    // kept.
                    throw new ArgumentNullException("NavigateUrl");
                }
                // An address set before the form is shown is loaded by OnVisibleChanged on its
                // next show.
                bNeedNavigate = true;
                _NavigateUrl = value;
            }
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            if(Visible)
            {
                if(!TopLevel)
                {
                    TopLevel = true;	//导航有过快的话会出现Activex的问题，不作为子窗口就会引发Activex问题，为了解决Activex问题，只好设为Toplevel。
                }
                if(bNeedNavigate)
                {
                    InternalNavigate();
                }
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // The close is cancelled and the form is only hidden, so the form and its browser
            // survive until Dispose.
            e.Cancel = true;
            Visible = false;
        }

        private void InternalNavigate()
        {
            // BeginInvoke posts Navigate to the control's message queue, so this returns before
            // navigation begins.
            webBrowser.BeginInvoke(new NavigateDelegate(webBrowser.Navigate), new object[]{NavigateUrl});
        }

        public void NavigateAndShow(Uri uri)
        {
            NavigateUrl = uri.ToString();
            InternalNavigate();
            Show();
        }

        public void NavigateAndShow(string url)
        {
            // Relative or malformed addresses, such as "page.html", are ignored without an error.
            if(Uri.IsWellFormedUriString(url, UriKind.Absolute))
            {
                NavigateAndShow(new Uri(url));
            }
        }

        private void webBrowser_DocumentCompleted(object sender, System.Windows.Forms.WebBrowserDocumentCompletedEventArgs e)
        {
            // A resource that is not an HTML document (an image, a download) has no document or body:
            // the form keeps its size and is titled with the address.
            var body = webBrowser.Document == null ? null : webBrowser.Document.Body;
            if (body != null)
            {
                // The scroll rectangle is the page's full content size, so a body of 800 by 1200
                // makes the client area 800 by 1200, with no upper limit.
                var size = new Size(body.ScrollRectangle.Width, body.ScrollRectangle.Height);
                ClientSize = size;
                webBrowser.Size = size;
            }
            // Once a load completes, showing the form again does not reload the page.
            bNeedNavigate = false;
            Text = body != null ? body.Document.Title : e.Url.ToString();
        }

        private void webBrowser_Navigating(object sender, System.Windows.Forms.WebBrowserNavigatingEventArgs e)
        {
            // This loading caption stays until DocumentCompleted replaces it with the title or
            // address.
            Text = "[加载]" + e.Url;
        }

        protected override void Dispose(bool disposing)
        {
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        private void InitializeComponent()
        {
            webBrowser = new System.Windows.Forms.WebBrowser();
            SuspendLayout();

            webBrowser.AllowWebBrowserDrop = false;
            webBrowser.Dock = DockStyle.Fill;
            webBrowser.IsWebBrowserContextMenuEnabled = false;
            webBrowser.Location = new Point(0, 0);
            webBrowser.MinimumSize = new Size(20, 20);
            webBrowser.Name = "webBrowser";
            webBrowser.ScriptErrorsSuppressed = true;
            webBrowser.Size = new Size(672, 306);
            webBrowser.TabIndex = 0;
            webBrowser.Navigating += new WebBrowserNavigatingEventHandler(webBrowser_Navigating);
            webBrowser.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(webBrowser_DocumentCompleted);

            AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(672, 306);
            Controls.Add(webBrowser);
            Name = "BrowserForm";
            ShowIcon = false;
            Text = "BrowserForm";
            ResumeLayout(false);
        }

        private System.Windows.Forms.WebBrowser webBrowser;

        private delegate void NavigateDelegate(string url);
        private bool bNeedNavigate = false;

        /// <summary>
        /// The getter returns this address until a non-empty one is set.
        /// </summary>
        private string _NavigateUrl = "about:blank";

        private System.ComponentModel.IContainer components = null;
    }
}
