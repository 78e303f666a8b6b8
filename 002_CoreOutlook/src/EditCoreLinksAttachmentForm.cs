/*
 * A dialog that lets the user remove entries from a dictionary of link ids mapped to display
 * strings, editing the caller's dictionary instance in place. On load and after each removal, the
 * list box is rebound to the dictionary's current contents. Removing the last entry sets the
 * dialog result to OK, which closes the form when it is shown modally.
 */
namespace CoreOutlook
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows.Forms;
    using CoreShared2013;

    public class EditCoreLinksAttachmentForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// the string dictionary of Links. the link id as key, the core shortcut item string as value.
        /// </summary>
        private Dictionary<string, string> _links;
        private BindingSource _bs = null;
        private IContainer components;
        private ListBox listBoxLinks;
        private Button buttonOK;
        private Button buttonRemoveLink;

        /// <summary>
        /// The dictionary is stored, not copied, so every removal made here is visible to the
        /// caller after the dialog closes.
        /// </summary>
        public EditCoreLinksAttachmentForm(ref Dictionary<string, string> links)
        {
            this._links = links;
            this.Icon = SharedResources.GetIcon(IconID.Core);

            //
            // Required for Windows Form Designer support
            //
            this.InitializeComponent();
        }

        private void EditCoreLinksAttachmentForm_Load(object sender, EventArgs e)
        {
            this.BindListBox();
        }

        private void buttonRemoveLink_Click(object sender, EventArgs e)
        {
            // Each selected item is a KeyValuePair from the bound dictionary, and only its key is
            // needed for removal. Several items can be selected at once because the list box uses
            // MultiExtended selection.
            foreach (KeyValuePair<string, string> item in this.listBoxLinks.SelectedItems)
            {
                this._links.Remove(item.Key);
            }

            this.BindListBox();
            if (this._links.Count == 0)
            {
                this.DialogResult = DialogResult.OK;
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                if (this.components != null)
                {
                    this.components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        private void BindListBox()
        {
            // A new BindingSource is built on each call so the list shows the dictionary as it is
            // now. An empty dictionary clears the list instead of binding.
            this._bs = null;
            if (this._links.Count > 0)
            {
                this._bs = new BindingSource(this._links, null);
                this.listBoxLinks.DataSource = this._bs;
                this.listBoxLinks.DisplayMember = "Value";
            }
            else
            {
                this.listBoxLinks.DataSource = null;
            }
        }

        private void InitializeComponent()
        {
            this.listBoxLinks = new System.Windows.Forms.ListBox();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonRemoveLink = new System.Windows.Forms.Button();
            this.SuspendLayout();
            //
            // listBoxLinks
            //
            this.listBoxLinks.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.listBoxLinks.FormattingEnabled = true;
            this.listBoxLinks.Location = new System.Drawing.Point(12, 12);
            this.listBoxLinks.Name = "listBoxLinks";
            this.listBoxLinks.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.listBoxLinks.Size = new System.Drawing.Size(427, 173);
            this.listBoxLinks.TabIndex = 0;
            //
            // buttonOK
            //
            this.buttonOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Location = new System.Drawing.Point(364, 200);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 1;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            //
            // buttonRemoveLink
            //
            this.buttonRemoveLink.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.buttonRemoveLink.Location = new System.Drawing.Point(12, 200);
            this.buttonRemoveLink.Name = "buttonRemoveLink";
            this.buttonRemoveLink.Size = new System.Drawing.Size(75, 23);
            this.buttonRemoveLink.TabIndex = 2;
            this.buttonRemoveLink.Text = "Remove";
            this.buttonRemoveLink.UseVisualStyleBackColor = true;
            this.buttonRemoveLink.Click += new System.EventHandler(this.buttonRemoveLink_Click);
            //
            // EditCoreLinksAttachmentForm
            //
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(451, 235);
            this.Controls.Add(this.buttonRemoveLink);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.listBoxLinks);
            this.Name = "EditCoreLinksAttachmentForm";
            this.Text = "Edit Core Links";
            this.Load += new System.EventHandler(this.EditCoreLinksAttachmentForm_Load);
            this.ResumeLayout(false);
        }
    }
}
