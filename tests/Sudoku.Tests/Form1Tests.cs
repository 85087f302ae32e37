using System;
using System.Drawing;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Sudoku.Tests
{
  // One class, so that xunit runs these tests one at a time, as Windows Forms under Mono needs.
  public class Form1Tests
  {
    // Drives Form1 through its own handlers, as the mouse and the keyboard do.
    class Utente : Form1
    {
      public Utente() { Show(); }

      public T Leggi<T>(string nome)
      {
        return (T)typeof(Form1).GetField(nome, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this);
      }

      public void Clicca(int x, int y) { OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0)); }
      public void Tasto(Keys k) { ProcessDialogKey(k); }
      public void Scrivi(char c) { OnKeyPress(new KeyPressEventArgs(c)); }

      public void Metti(int x, int y, int v)
      {
        int cs = Leggi<int>("cellsize");
        Clicca(10 + x * cs + cs / 2, 10 + y * cs + cs / 2);
        Scrivi((char)('0' + v));
      }

      public string Risolvi()
      {
        Scrivi('\r');
        Assert.True(Leggi<Thread>("oThread").Join(60000));
        return Leggi<Label>("label1").Text;
      }
    }

    // A full valid grid: each row, column and box holds 1-9 once.
    static int Piena(int x, int y) { return (y * 3 + y / 3 + x) % 9 + 1; }

    static void AssertValida(int[,] val)
    {
      for (int a = 0; a < 9; a++)
      {
        int riga = 0, colonna = 0, box = 0;
        for (int b = 0; b < 9; b++)
        {
          riga |= 1 << val[b, a];
          colonna |= 1 << val[a, b];
          box |= 1 << val[(a % 3) * 3 + b % 3, (a / 3) * 3 + b / 3];
        }
        Assert.Equal(0x3FE, riga);
        Assert.Equal(0x3FE, colonna);
        Assert.Equal(0x3FE, box);
      }
    }

    [Fact]
    public void ClickSelectsACellAndArrowsStopAtTheEdges()
    {
      using (var f = new Utente())
      {
        int cs = f.Leggi<int>("cellsize");
        f.Clicca(10 + 4 * cs + 2, 10 + 2 * cs + 2);
        Assert.Equal(4, f.Leggi<int>("actx"));
        Assert.Equal(2, f.Leggi<int>("acty"));

        f.Tasto(Keys.Right);
        f.Tasto(Keys.Down);
        Assert.Equal(5, f.Leggi<int>("actx"));
        Assert.Equal(3, f.Leggi<int>("acty"));

        for (int i = 0; i < 5; i++) { f.Tasto(Keys.Up); f.Tasto(Keys.Left); }
        Assert.Equal(0, f.Leggi<int>("actx"));
        Assert.Equal(0, f.Leggi<int>("acty"));
        for (int i = 0; i < 10; i++) { f.Tasto(Keys.Down); f.Tasto(Keys.Right); }
        Assert.Equal(8, f.Leggi<int>("actx"));
        Assert.Equal(8, f.Leggi<int>("acty"));
      }
    }

    [Fact]
    public void DigitsAreGivensSpaceAndZeroClearOtherKeysDoNothing()
    {
      using (var f = new Utente())
      {
        var val = f.Leggi<int[,]>("val");
        var valorig = f.Leggi<int[,]>("valorig");

        f.Metti(6, 1, 5);
        Assert.Equal(5, val[6, 1]);
        Assert.Equal(5, valorig[6, 1]);
        f.Scrivi('a');
        Assert.Equal(5, val[6, 1]);

        f.Tasto(Keys.Space);
        Assert.Equal(0, val[6, 1]);
        Assert.Equal(0, valorig[6, 1]);

        f.Scrivi('9');
        f.Scrivi('0');
        Assert.Equal(0, val[6, 1]);
        Assert.Equal(0, valorig[6, 1]);
      }
    }

    [Fact]
    public void SolveFillsTheGridAndKeepsTheGivens()
    {
      using (var f = new Utente())
      {
        // Givens in several boxes, among them one in the bottom-right box.
        int[,] dati = { { 0, 0, 5 }, { 4, 1, 3 }, { 7, 2, 9 }, { 1, 4, 8 }, { 5, 5, 2 }, { 2, 7, 6 }, { 8, 8, 7 } };
        for (int i = 0; i < dati.GetLength(0); i++) f.Metti(dati[i, 0], dati[i, 1], dati[i, 2]);

        Assert.Equal("Solved", f.Risolvi());
        var val = f.Leggi<int[,]>("val");
        AssertValida(val);
        for (int i = 0; i < dati.GetLength(0); i++) Assert.Equal(dati[i, 2], val[dati[i, 0], dati[i, 1]]);
      }
    }

    [Fact]
    public void NoSolutionLeavesTheGridAsTyped()
    {
      // Two equal givens in one box; and givens without a clash that leave both (7, 0) and (8, 0)
      // only 8, so the solver places one of them before it fails and must take it back.
      int[][,] casi =
      {
        new int[,] { { 3, 3, 4 }, { 5, 4, 4 } },
        new int[,] { { 0, 0, 1 }, { 1, 0, 2 }, { 2, 0, 3 }, { 3, 0, 4 }, { 4, 0, 5 }, { 5, 0, 6 }, { 6, 0, 7 }, { 7, 4, 9 }, { 8, 7, 9 } },
      };
      foreach (var dati in casi)
      {
        using (var f = new Utente())
        {
          for (int i = 0; i < dati.GetLength(0); i++) f.Metti(dati[i, 0], dati[i, 1], dati[i, 2]);

          Assert.Equal("No solution", f.Risolvi());
          Assert.Equal(f.Leggi<int[,]>("valorig"), f.Leggi<int[,]>("val"));
        }
      }
    }

    [Fact]
    public void SlowMotionGivesTheSameResult()
    {
      using (var f = new Utente())
      {
        f.Leggi<CheckBox>("checkBox1").Checked = true;
        for (int x = 0; x < 9; x++)
          for (int y = 0; y < 9; y++)
            if (x != y || x > 2) f.Metti(x, y, Piena(x, y));

        Assert.Equal("Solved", f.Risolvi());
        var val = f.Leggi<int[,]>("val");
        for (int i = 0; i < 3; i++) Assert.Equal(Piena(i, i), val[i, i]);
      }
    }

    [Fact]
    public void ResizeFitsTheCells()
    {
      using (var f = new Utente())
      {
        f.ClientSize = new Size(456, 430);
        Assert.Equal(34, f.Leggi<int>("cellsize"));
        f.ClientSize = new Size(700, 700);
        Assert.Equal(64, f.Leggi<int>("cellsize"));
        // Too low for even a 1-pixel cell: a click must not divide by zero.
        f.ClientSize = new Size(456, 125);
        f.Clicca(20, 20);
      }
    }

    [Fact]
    public void WhileSolvingKeysChangeNothingAndClosingEndsTheSolverThread()
    {
      using (var f = new Utente())
      {
        f.Leggi<CheckBox>("checkBox1").Checked = true;
        f.Scrivi('\r');
        var thread = f.Leggi<Thread>("oThread");
        Thread.Sleep(200);
        Assert.True(thread.IsAlive);

        // The solver has put 1 in (0, 0) by now. Enter starts no second thread; a digit and Space
        // leave the grid to the solver.
        f.Scrivi('\r');
        Assert.Same(thread, f.Leggi<Thread>("oThread"));
        f.Metti(0, 0, 2);
        Assert.Equal(0, f.Leggi<int[,]>("valorig")[0, 0]);
        f.Tasto(Keys.Space);
        Assert.Equal(1, f.Leggi<int[,]>("val")[0, 0]);

        f.Close();
        Assert.True(thread.Join(10000));
        // Aborted (Mono shows it as AbortRequested), not stopped by an exception from drawing on
        // the closed form.
        Assert.NotEqual(0, (int)(thread.ThreadState & (ThreadState.Aborted | ThreadState.AbortRequested)));
      }
    }
  }
}
