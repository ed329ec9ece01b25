/*
 * A multiline text box that batches appended text: AddText buffers strings and schedules a single
 * delayed UI-thread append, so a burst of calls causes one update.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Text;
using Tool;

namespace CustomView{
    public class TextBoxPro:TextBox{
        bool aboutRefresh = false;
        StringBuilder sb = new StringBuilder(256);

        public TextBoxPro(){
            Multiline = true;
            Font = new Font("Consolas", 9);
        }
        
        public void AddText(string text){
            sb.Append(text);
            // Only the first call in a window schedules a flush; later calls just add to the
            // buffer until the flush empties it and clears the flag.
            if(!aboutRefresh){
                aboutRefresh = true;
                ThreadHelper.RunOnUiThreadDelayed(()=>{
                    string pending = sb.ToString();
                    sb.Clear();
                    AppendText(pending);
                    aboutRefresh = false;
                },50,FindForm());
            }
        }
    }
}
