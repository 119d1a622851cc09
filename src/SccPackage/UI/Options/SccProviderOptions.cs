/*
 * Adds a Visual Studio options page whose window is a small control with one button. The button
 * calls ConfigurePlastic on the library access object obtained from ClassLoader. No settings are
 * stored on the page itself.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.Shell;

using PlasticSCM.PlasticVSExtensibility.Commands;

namespace SysaVia.PlasticVSPackage.SccPackage.UI.Options
{
    [Guid("2AC18AA1-0C4B-4070-9A8D-ED6389993E73")]
    class SccProviderOptions : DialogPage
    {
        /// <summary>
        /// Keeps the most recently created control.
        /// </summary>
        SccProviderOptionsControl page;

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        protected override IWin32Window Window
        {
            get
            {
                // A new control is built on every read of Window and placed at the page's top-left
                // corner.
                page = new SccProviderOptionsControl();
                page.Location = new Point(0, 0);
                return page;
            }
        }
    }

    public class SccProviderOptionsControl : UserControl
    {
        public SccProviderOptionsControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Hands configuration off to the library, and nothing on this control changes afterwards.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            ClassLoader.
                GetLibPlasticAccess().
                ConfigurePlastic();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SccProviderOptionsControl));
            this.btPreffs = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // btPreffs
            // 
            this.btPreffs.AccessibleDescription = null;
            this.btPreffs.AccessibleName = null;
            resources.ApplyResources(this.btPreffs, "btPreffs");
            this.btPreffs.BackgroundImage = null;
            this.btPreffs.Font = null;
            this.btPreffs.Name = "btPreffs";
            this.btPreffs.UseVisualStyleBackColor = true;
            this.btPreffs.Click += new System.EventHandler(this.button1_Click);
            // 
            // label1
            // 
            this.label1.AccessibleDescription = null;
            this.label1.AccessibleName = null;
            resources.ApplyResources(this.label1, "label1");
            this.label1.Font = null;
            this.label1.Name = "label1";
            // 
            // SccProviderOptionsControl
            // 
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = null;
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btPreffs);
            this.Font = null;
            this.Name = "SccProviderOptionsControl";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button btPreffs;
        private System.Windows.Forms.Label label1;
    }
}
