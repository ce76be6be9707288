/*
 * Hosts one page at a time in a content panel above a footer of command buttons, and keeps a stack
 * of earlier pages for going back. The type-name and Type overloads of NavigateTo create an
 * instance and end in the Control overload. That overload deactivates the current page, pushing it
 * on the history, gives a Page its parameters and this view, then activates the new page.
 * NavigateBack pops the stack without pushing. Deactivating clears the footer, so commands added
 * through AddCommand last only until the next page switch.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using de.selvovio.aurelio.labM.client.util;
using System.Drawing;

namespace de.selvovio.aurelio.labM.client.UI.components
{
    /// <summary>
    /// This views allows page navigation. It stores a history of pages visited
    /// so a back() is possible too.
    /// </summary>
    public class PageNavigationView : UserControl
    {
        /// <summary>
        /// Null before the first navigation; any Control can be shown, but only a Page gets the
        /// activate/deactivate callbacks.
        /// </summary>
        private Control currentPage;
        private Stack<Control> pageHistory = new Stack<Control>();

        private System.ComponentModel.IContainer components = null;
        private Panel panelContent;
        private Panel panelFooter;
        private Panel panelCommands;
        private Panel footerPanelTop;
        private StyleSheetManager styleSheetManager;

        public PageNavigationView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Controls that are not a Page never block closing.
        /// </summary>
        public bool CanClose
        {
            get
            {
                return !(currentPage is Page) || ((Page)currentPage).CanClose;
            }
        }

        public bool NavigateTo(Control page, params object[] parameters)
        {
            // A veto from the current page leaves everything unchanged.
            if (!deactivateCurrentPage(true))
            {
                return false;
            }

            currentPage = page;

            if (currentPage is Page)
            {
                ((Page)currentPage).Parameters = parameters;
                ((Page)currentPage).PageNavigationView = this;
            }

            // On failure the new page stays current and shown, and the old page is already on the
            // history.
            if (!activateCurrentPage())
            {
                return false;
            }

            return true;
        }

        public bool NavigateTo(Type pageType, params object[] parameters)
        {
            // Needs a public parameterless constructor; an instance that is not a Control throws.
            object page = Activator.CreateInstance(pageType);

            if (page is Control)
            {
                return NavigateTo((Control)page, parameters);
            }
            else
            {
                throw new Exception(pageType + " is not a control or page");
            }
        }

        public bool NavigateTo(string pageTypeName, params object[] parameters)
        {
            // Type.GetType returns null for a name it cannot resolve, and the call below then
            // throws.
            Type pageType = Type.GetType(pageTypeName);
            return NavigateTo(pageType, parameters);
        }

        public bool NavigateBack()
        {
            // With an empty history nothing changes.
            if (pageHistory.Count == 0)
            {
                return false;
            }

            // false: going back does not push the page being left.
            if (!deactivateCurrentPage(false))
            {
                return false;
            }

            currentPage = pageHistory.Pop();

            if (!activateCurrentPage())
            {
                return false;
            }

            return true;
        }

        private bool deactivateCurrentPage(bool addToHistory)
        {
            if (currentPage == null)
            {
                return true;
            }

            if (currentPage is Page && !((Page)currentPage).OnDeactivatePage())
            {
                return false;
            }

            panelContent.Controls.Remove(currentPage);

            if (addToHistory)
            {
                pageHistory.Push(currentPage);
            }

            panelCommands.Controls.Clear();

            return true;
        }

        private bool activateCurrentPage()
        {
            if (currentPage == null)
            {
                return true;
            }

            // The page is parented in the content panel before OnActivatePage runs.
            currentPage.Dock = DockStyle.Fill;
            panelContent.Controls.Add(currentPage);

            if (currentPage is Page && !((Page)currentPage).OnActivatePage())
            {
                return false;
            }

            return true;
        }

        public void AddCommand(string text, EventHandler eventHandler)
        {
            // The text is looked up as a localization key.
            text = I18NDictionary.CurrentI18NDictionary.getI18N(text);

            Button button = new Button();
            button.Text = text;
            // The button fills the panel height minus its padding, e.g. 50 - 5 - 5 = 40.
            button.Height = panelCommands.Height - panelCommands.Padding.Top - panelCommands.Padding.Bottom;
            button.Width = 100;
            button.UseVisualStyleBackColor = true;
            // Buttons line up right to left with 5px gaps: with a width of 383, the first goes at
            // 383 - 1 * 105 = 278 and the second at 383 - 2 * 105 = 173.
            button.Location = new System.Drawing.Point(
                panelCommands.Width - (panelCommands.Controls.Count + 1) * (button.Width + 5),
                panelCommands.Padding.Top);
            button.Anchor = AnchorStyles.Right;
            button.Click += eventHandler;

            panelCommands.Controls.Add(button);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The 52px footer is a 2px top strip above the 50px commands panel.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.panelContent = new Panel();
            this.panelFooter = new Panel();
            this.panelCommands = new Panel();
            this.footerPanelTop = new Panel();
            this.styleSheetManager = new StyleSheetManager(this.components);
            this.panelFooter.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.styleSheetManager)).BeginInit();
            this.SuspendLayout();
            // 
            // panelContent
            // 
            this.panelContent.Dock = DockStyle.Fill;
            this.panelContent.Location = new Point(0, 0);
            this.panelContent.Name = "panelContent";
            this.panelContent.Padding = new Padding(15);
            this.panelContent.Size = new Size(383, 274);
            this.styleSheetManager.SetStyle(this.panelContent, "");
            this.panelContent.TabIndex = 1;
            // 
            // panelFooter
            // 
            this.panelFooter.Controls.Add(this.panelCommands);
            this.panelFooter.Controls.Add(this.footerPanelTop);
            this.panelFooter.Dock = DockStyle.Bottom;
            this.panelFooter.Location = new Point(0, 274);
            this.panelFooter.Name = "panelFooter";
            this.panelFooter.Size = new Size(383, 52);
            this.styleSheetManager.SetStyle(this.panelFooter, "");
            this.panelFooter.TabIndex = 2;
            // 
            // panelCommands
            // 
            this.panelCommands.BackColor = Color.Transparent;
            this.panelCommands.Dock = DockStyle.Fill;
            this.panelCommands.Location = new Point(0, 2);
            this.panelCommands.Name = "panelCommands";
            this.panelCommands.Padding = new Padding(5);
            this.panelCommands.Size = new Size(383, 50);
            this.styleSheetManager.SetStyle(this.panelCommands, "footerPanel");
            this.panelCommands.TabIndex = 2;
            // 
            // footerPanelTop
            // 
            this.footerPanelTop.BackColor = Color.DarkOrange;
            this.footerPanelTop.Dock = DockStyle.Top;
            this.footerPanelTop.Location = new Point(0, 0);
            this.footerPanelTop.Name = "footerPanelTop";
            this.footerPanelTop.Size = new Size(383, 2);
            this.styleSheetManager.SetStyle(this.footerPanelTop, "footerPanelTop");
            this.footerPanelTop.TabIndex = 1;
            // 
            // PageNavigationView
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.panelContent);
            this.Controls.Add(this.panelFooter);
            this.Name = "PageNavigationView";
            this.Size = new Size(383, 326);
            this.styleSheetManager.SetStyle(this, "");
            this.panelFooter.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.styleSheetManager)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
