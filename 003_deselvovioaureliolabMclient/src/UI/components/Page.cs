/*
 * Page is a base user control for navigable views, with a CanClose veto and activation hooks that
 * report success. PageFunction wraps one page, docks it to fill itself, and delegates CanClose and
 * both hooks to it. On activation it first copies its Parameters and PageNavigationView into the
 * inner page. On deactivation it raises OnAfterDeactivatePage with the inner page and IsCancelled,
 * but only after the inner page agrees.
 */
using System;
using System.Windows.Forms;

namespace de.selvovio.aurelio.labM.client.UI.components
{
    public class Page : UserControl
    {
        public object[] Parameters { get; set; }
        public PageNavigationView PageNavigationView { get; set; }

        /// <summary>
        /// By default every page can close; subclasses override this to veto closing.
        /// </summary>
        public virtual bool CanClose
        {
            get { return true; }
        }

        /// <summary>
        /// can be overwritten to perform actions on page activation
        /// </summary>
        /// <returns>true if the activation was successful</returns>
        public virtual bool OnActivatePage()
        {
            return true;
        }

        /// <summary>
        /// can be overwritten to perform actions on page deactivation
        /// </summary>
        /// <returns>true if the page can be deactivated</returns>
        public virtual bool OnDeactivatePage()
        {
            return true;
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // Page
            // 
            this.Name = "Page";
            this.ResumeLayout(false);
        }

    }

    public class PageFunction : Page
    {
        public Page Page { get; set; }
        public bool IsCancelled { get; set; }

        public override bool CanClose
        {
            get { return this.Page.CanClose; }
        }

        public PageFunction(Type pageType)
        {
            // Create an instance of the page and let it fill this control
            Object page = Activator.CreateInstance(pageType);
            // A type that does not derive from Control is rejected with an exception naming that
            // type.
            if (page is Control)
            {
                this.Page = (Page)page;
                this.Page.Dock = DockStyle.Fill;
                this.Controls.Add(this.Page);
            }
            else
            {
                throw new Exception(pageType + " is not a control or page");
            }
        }

        public PageFunction(Page page)
        {
            this.Page = page;
            page.Dock = DockStyle.Fill;
            this.Controls.Add(page);
        }

        public override bool OnActivatePage()
        {
            // These values are copied at each activation, so Parameters set on the wrapper must be
            // assigned before OnActivatePage is called.
            this.Page.Parameters = this.Parameters;
            this.Page.PageNavigationView = this.PageNavigationView;
            return Page.OnActivatePage();
        }

        public override bool OnDeactivatePage()
        {
            bool canDeactivate = Page.OnDeactivatePage();
            // The event fires only when the inner page allowed deactivation; if the inner page
            // refuses, no event is raised.
            if (canDeactivate)
            {
                OnAfterDeactivatePage(Page, IsCancelled);
            }
            return canDeactivate;
        }

        public delegate void OnAfterDeactivatePageHandler(Page page, bool isCancelled);
        public event OnAfterDeactivatePageHandler OnAfterDeactivatePage;
    }
}
