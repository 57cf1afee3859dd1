using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace AghView.Tests
{
    /// <summary>
    /// The real AGHViewer, created and set going as Main does it, with its parts at hand.
    /// </summary>
    sealed class Viewer : IDisposable
    {
        public readonly AGHViewer Form;

        public Viewer()
        {
            Form = (AGHViewer)Activator.CreateInstance(typeof(AGHViewer), true);
            Assert.True(Form.InitializeGraphics());
            Form.Show();
            Application.DoEvents();
        }

        public T Get<T>(string field)
        {
            return (T)typeof(AGHViewer).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);
        }

        public TreeView Tree { get { return Get<TreeView>("textureFolderTree"); } }
        public ListView Files { get { return Get<ListView>("filesView"); } }
        public PictureBox Picture { get { return Get<PictureBox>("pictureBox"); } }
        public Panel ImagePanel { get { return Get<Panel>("ImagePanel"); } }

        public MenuItem Menu(string field)
        {
            return Get<MenuItem>(field);
        }

        public string Status(string field)
        {
            return Get<StatusBarPanel>(field).Text;
        }

        public void SelectFolder(string name)
        {
            foreach (TreeNode node in Tree.Nodes)
                if (node.Text == name) Tree.SelectedNode = node;
            Assert.Equal(name, Tree.SelectedNode.Text);
        }

        /// <summary>
        /// Selects the named files as a click and then control-clicks do: the first is focused.
        /// </summary>
        public void SelectFiles(params string[] names)
        {
            Files.SelectedItems.Clear();
            foreach (string name in names)
                foreach (ListViewItem item in Files.Items)
                    if (item.Text == name)
                    {
                        if (name == names[0]) item.Focused = true;
                        item.Selected = true;
                    }
            Assert.Equal(names.Length, Files.SelectedItems.Count);
        }

        /// <summary>
        /// Raises a control's event as the user's click or double-click would, e.g. "OnClick".
        /// </summary>
        public static void Raise(Control control, string onEvent)
        {
            typeof(Control).GetMethod(onEvent, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { EventArgs.Empty });
        }

        /// <summary>
        /// Chooses a folder in Mono's folder dialog as the user does, through its tree from
        /// My Computer down, then presses OK.
        /// </summary>
        public static void ChooseFolder(Form dialog, string path)
        {
            TreeView tree = dialog.Controls.OfType<TreeView>().Single();
            tree.Nodes[0].Expand();
            TreeNode node = tree.Nodes[0].Nodes.Cast<TreeNode>().Single(child => child.Text == "My Computer");
            while (RealPath(node) != path)
            {
                node.Expand();
                node = node.Nodes.Cast<TreeNode>().First(child => (path + "/").StartsWith(RealPath(child).TrimEnd('/') + "/"));
            }
            tree.SelectedNode = node;
            ((Button)dialog.AcceptButton).PerformClick();
        }

        static string RealPath(TreeNode node)
        {
            return (string)node.GetType().GetProperty("RealPath").GetValue(node);
        }

        public Color Pixel(int x, int y)
        {
            return ((Bitmap)Picture.Image).GetPixel(x, y);
        }

        /// <summary>
        /// Runs the action; each dialog that it opens is handed to answer and then closed.
        /// </summary>
        public static void AnswerDialogs(Action action, Action<Form> answer)
        {
            List<Form> seen = new List<Form>();
            Timer timer = new Timer();
            timer.Interval = 200;
            timer.Tick += delegate
            {
                Form[] forms = new Form[Application.OpenForms.Count];
                ((System.Collections.ICollection)Application.OpenForms).CopyTo(forms, 0);
                foreach (Form open in forms)
                    if (open.Modal && !seen.Contains(open))
                    {
                        seen.Add(open);
                        answer(open);
                        open.Close();
                    }
            };
            timer.Start();
            try { action(); }
            finally { timer.Stop(); timer.Dispose(); }
            Assert.NotEmpty(seen);
        }

        public void Dispose()
        {
            if (!Form.IsDisposed) Form.Dispose();
        }
    }
}
