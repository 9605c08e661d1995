using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using norvavia.LIB;
using Xunit;

namespace norvavia.Tests
{
    /// <summary>
    /// Shows real message boxes: runs under Xvfb.
    /// </summary>
    public class InspectionTests
    {
        [Fact]
        public void ToStringMessageBoxShowsEachValueUnderItsTitle()
        {
            Guid id = Guid.NewGuid(), message = Guid.NewGuid();
            GeneralObject obj = Schema.Build(Schema.Element(id, "Show", "norvavia.Inspection.Controls.Elements.ToStringMessageBox, norvavia.Inspection.Controls.Elements", "Title='Inspect' MessageId='" + message + "'>"));
            List<string> shown = new List<string>();
            // Setting the field shows a modal box and returns only once it closes. This timer
            // ticks inside the box's message loop, records each open form's title and text, and
            // closes it.
            Timer closer = new Timer { Interval = 100 };
            closer.Tick += (sender, e) =>
            {
                // The forms are copied to a list first because closing a form changes
                // Application.OpenForms during the loop.
                foreach (Form box in Application.OpenForms.Cast<Form>().ToList())
                {
                    // Mono's message box keeps its text in this field.
                    shown.Add(box.Text + ": " + box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                    box.Close();
                }
            };
            closer.Start();

            obj.TryGetElement(id).GetField(message).Value = 42;
            // A null value is shown as the text NULL.
            obj.TryGetElement(id).GetField(message).Value = null;

            closer.Stop();
            Assert.Equal(new[] { "Inspect: 42", "Inspect: NULL" }, shown);
        }
    }
}
