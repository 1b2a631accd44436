/*
 * Attached property that loads an RTF string into a RichTextBox. Each change replaces the whole
 * document, either clearing it or parsing the new text as RTF through an in-memory stream.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.IO;

namespace ProfileEditorDLL.Views.Behaviors {
    public class RTFDocumentBehavior {

        public static readonly DependencyProperty RTFDocumentProperty = DependencyProperty.RegisterAttached("RTFDocument", typeof(string), typeof(RTFDocumentBehavior), new PropertyMetadata(OnPropertyChanged));

        public static string GetRTFDocument(RichTextBox rtb) {
            return (string)rtb.GetValue(RTFDocumentProperty);
        }

        public static void SetRTFDocument(RichTextBox rtb, string content) {
            rtb.SetValue(RTFDocumentProperty, content);
        }

        public static MemoryStream GenerateStreamFromString(string s) {
            MemoryStream stream = new MemoryStream();
            // The writer is not disposed, since disposing it would close the stream the caller
            // still reads; by default it writes UTF-8.
            StreamWriter writer = new StreamWriter(stream);
            writer.Write(s);
            writer.Flush();
            // Rewinds so the reader starts at the first byte rather than at the end left by the
            // write.
            stream.Position = 0;
            return stream;
        }
        
        public static void OnPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e) {
            RichTextBox rtb = sender as RichTextBox;
            if (rtb != null) {
                // The range spans the whole document, so Load replaces the existing content rather
                // than appending to it.
                TextRange tr = new TextRange(rtb.Document.ContentStart, rtb.Document.ContentEnd);
                // A null value clears the box.
                if (e.NewValue == null)
                    tr.Text = string.Empty;
                else
                    using (MemoryStream RTFMemoryStream = GenerateStreamFromString(e.NewValue.ToString()))
                        tr.Load(RTFMemoryStream, DataFormats.Rtf);
            }
        }
    }
}
