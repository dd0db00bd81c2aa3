// Stand-in for the recipe program Домашно (Domashno.exe), which is not part of this project: it
// only shows the arguments it was started with, so that the start after install and the .doma
// association ("--import" and the file) can be seen.
using System.Windows.Forms;

static class Domashno
{
    static void Main(string[] args)
    {
        MessageBox.Show("Аргументи: " + string.Join(" ", args), "Домашно");
    }
}
