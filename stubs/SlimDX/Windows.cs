// Stand-in for SlimDX.Windows: a RenderForm is a plain Form, and MessagePump.Run calls the loop
// again and again while the form is open.
using System.Windows.Forms;

namespace SlimDX.Windows
{
    public class RenderForm : Form
    {
        public RenderForm(string text)
        {
            Text = text;
        }
    }

    public delegate void MainLoop();

    public static class MessagePump
    {
        public static void Run(Form form, MainLoop mainLoop)
        {
            bool closed = false;
            form.FormClosed += delegate { closed = true; };
            form.Show();
            while (!closed)
            {
                Application.DoEvents();
                if (!closed)
                    mainLoop();
            }
        }
    }
}
