/*
 * WinForms helpers. Invoke and ShowMsg run their work on the control's UI thread when
 * InvokeRequired is set, and block until that work ends; otherwise they run it directly. The other
 * two set a grid's protected double buffering and insert a sequence into a BindingList.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;

namespace Garretor.Windows.Forms
{
    /// <summary>
    /// 控件扩展方法
    /// </summary>
    public static class ControlExtensions
    {
        /// <summary>
        /// 在控件线程上执行，并等待完成。
        /// </summary>
        public static void Invoke(this Control control, Action action)
        {
            // The cast picks Control's own Invoke(Delegate) over this extension of the same name.
            if (control.InvokeRequired)
                control.Invoke((Delegate)action);
            else
                action();
        }

        /// <summary>
        /// 显示消息框，可在任意线程调用。
        /// </summary>
        public static DialogResult ShowMsg(this Control control, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            if (control.InvokeRequired)
                return (DialogResult)control.Invoke(new Func<DialogResult>(() => MessageBox.Show(control, text, caption, buttons, icon)));
            return MessageBox.Show(control, text, caption, buttons, icon);
        }

        /// <summary>
        /// 设置表格双缓冲
        /// </summary>
        public static void SetDoubleBuffered(this DataGridView dataGridView, bool value)
        {
            // DoubleBuffered is protected on Control, so it is set through reflection.
            typeof(DataGridView).GetProperty("DoubleBuffered", BindingFlags.Instance | BindingFlags.NonPublic)!.SetValue(dataGridView, value, null);
        }

        /// <summary>
        /// 在指定位置依次插入多项
        /// </summary>
        public static void InsertRange<T>(this BindingList<T> list, int index, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                // index++ keeps the input order: inserting [x, y] at 1 into [a, b] gives [a, x, y,
                // b].
                list.Insert(index++, item);
            }
        }
    }
}
