/*
 * Shows a 9x9 Sudoku grid drawn directly on the form, lets the user pick a cell with the mouse or
 * arrow keys and type its digit, and solves the puzzle on a background thread. Typed digits go
 * into both val and valorig, so RefreshVals paints givens in blue and solver-placed digits in
 * black. The Solve button or Enter starts SolveSudokuDispStart. It rejects conflicting givens,
 * then runs a backtracking search that branches on the empty cell with the fewest legal digits,
 * using valdisp as its candidate table. Resize derives cellsize and fontsize from the client area,
 * and the drawing routines read them.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;

namespace Sudoku
{
  /// <summary>
  /// Descrizione di riepilogo per Form1.
  /// </summary>
  public partial class Form1 : System.Windows.Forms.Form
  {
    private System.Windows.Forms.Button button1;
    /// <summary>
    /// The solve thread; while it is alive, digit edits, Space clears and new solves are refused.
    /// </summary>
    private System.Threading.Thread oThread;
    private System.Windows.Forms.CheckBox checkBox1;
    private System.Windows.Forms.Label label1;

    /// <summary>
    /// Variabile di progettazione necessaria.
    /// </summary>
    private System.ComponentModel.Container components = null;

    /// <summary>
    /// Width and height of one cell in pixels; replaced by Form1_Resize, which also runs on load.
    /// </summary>
    private int cellsize = 40;
    /// <summary>
    /// Pixel offset of the grid's top-left corner inside the client area.
    /// </summary>
    private const int STARTX = 10;
    private const int STARTY = 10;

    /// <summary>
    /// Column (actx) and row (acty) of the highlighted cell, kept in 0..8 by SelectCell.
    /// </summary>
    private int actx = 0;
    private int acty = 0;

    /// <summary>
    /// Current grid, indexed [column, row], where 0 means empty; the solver fills it in place.
    /// </summary>
    private int[,] val = new int[9, 9];
    /// <summary>
    /// Candidate table per [column, row]: index 0 holds how many digits fit, and indexes 1 to 9 are
    /// 1 where that digit fits and 0 where it does not.
    /// </summary>
    private int[, ,] valdisp = new int[9, 9, 10];
    /// <summary>
    /// Digits the user typed; a cell whose val still equals this entry is drawn blue.
    /// </summary>
    private int[,] valorig = new int[9, 9];
    private int fontsize = 16;

    public Form1()
    {
      //
      // Necessario per il supporto di Progettazione Windows Form
      //
      InitializeComponent();
    }

    /// <summary>
    /// Liberare le risorse in uso.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (components != null) 
        {
          components.Dispose();
        }
      }
      base.Dispose(disposing);
			
    }

    #region Codice generato da Progettazione Windows Form
    /// <summary>
    /// Metodo necessario per il supporto della finestra di progettazione. 
    /// Non modificare il contenuto del metodo con l'editor di codice.
    /// </summary>
    private void InitializeComponent()
    {
      this.button1 = new System.Windows.Forms.Button();
      this.checkBox1 = new System.Windows.Forms.CheckBox();
      this.label1 = new System.Windows.Forms.Label();
      this.SuspendLayout();
      // 
      // button1
      // 
      this.button1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.button1.Location = new System.Drawing.Point(8, 400);
      this.button1.Name = "button1";
      this.button1.TabIndex = 0;
      this.button1.TabStop = false;
      this.button1.Text = "Solve";
      this.button1.Click += new System.EventHandler(this.button1_Click);
      // 
      // checkBox1
      // 
      this.checkBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.checkBox1.Location = new System.Drawing.Point(8, 376);
      this.checkBox1.Name = "checkBox1";
      this.checkBox1.TabIndex = 1;
      this.checkBox1.Text = "SlowMotion";
      // 
      // label1
      // 
      this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
      this.label1.Location = new System.Drawing.Point(120, 384);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(168, 32);
      this.label1.TabIndex = 2;
      // 
      // Form1
      // 
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.ClientSize = new System.Drawing.Size(456, 430);
      this.Controls.Add(this.label1);
      this.Controls.Add(this.checkBox1);
      this.Controls.Add(this.button1);
      this.KeyPreview = true;
      this.Name = "Form1";
      this.Text = "Form1";
      this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Form1_KeyDown);
      this.Resize += new System.EventHandler(this.Form1_Resize);
      this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Form1_MouseDown);
      this.Click += new System.EventHandler(this.Form1_Click);
      this.Closing += new System.ComponentModel.CancelEventHandler(this.Form1_Closing);
      this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.Form1_KeyPress);
      this.Load += new System.EventHandler(this.Form1_Load);
      this.Paint += new System.Windows.Forms.PaintEventHandler(this.Form1_Paint);
      this.ResumeLayout(false);

    }
    #endregion

    /// <summary>
    /// Il punto di ingresso principale dell'applicazione.
    /// </summary>
    [STAThread]
    static void Main()
    {
      Application.Run(new Form1());
    }

    /// <summary>
    /// Redraws all 81 cells, blue where val still matches valorig (givens, and empty cells) and
    /// black where the solver wrote a different value.
    /// </summary>
    private void RefreshVals()
    {
      for (int i = 0; i < 9; i++)
      {
        for (int j = 0; j < 9; j++)
        {
          if (val[i, j] == valorig[i, j])
            WriteCell(val[i, j], i, j, Color.Blue);
          else
            WriteCell(val[i, j], i, j, Color.Black);
        }
      }
    }

    /// <summary>
    /// Returning true consumes the arrow keys, so they move the highlight one cell instead of doing
    /// the form's focus navigation. Space clears the selected cell unless a solve is running.
    /// </summary>
    protected override bool ProcessDialogKey(Keys keyData)
    {
      switch (keyData)
      {
        case Keys.Up: SelectCell(actx, acty - 1);
          return true;
        case Keys.Down: SelectCell(actx, acty + 1);
          return true;
        case Keys.Left: SelectCell(actx - 1, acty);
          return true;
        case Keys.Right: SelectCell(actx + 1, acty);
          return true;
        case Keys.Space: if (oThread != null && oThread.IsAlive) return true;
          WriteCell(0, actx, acty, Color.Blue);
          val[actx, acty] = valorig[actx, acty] = 0;
          return true;
      }
      return false;
    }

    /// <summary>
    /// A coordinate outside 0..8 keeps the current value for that axis, so moving past an edge or
    /// clicking beyond the grid stays put on that axis. The old cell's four borders are repainted
    /// in their grid colours, red on every third line, before the new cell is outlined in yellow.
    /// </summary>
    private void SelectCell(int x, int y)
    {
      if (x < 0 || x > 8) x = actx;
      if (y < 0 || y > 8) y = acty;

      //codice per cella Corrente al precedente colore
      Graphics g = this.CreateGraphics();
      Pen p = new Pen(Color.Black);
      p.Color = (acty % 3 == 0) ? Color.Red : Color.Black;
      g.DrawLine(p, STARTX + actx * cellsize, STARTY + acty * cellsize, STARTX + (actx + 1) * cellsize, STARTY + acty * cellsize);
      p.Color = (actx % 3 == 0) ? Color.Red : Color.Black;
      g.DrawLine(p, STARTX + actx * cellsize, STARTY + acty * cellsize, STARTX + actx * cellsize, STARTY + (acty + 1) * cellsize);
      p.Color = ((actx + 1) % 3 == 0) ? Color.Red : Color.Black;
      g.DrawLine(p, STARTX + (actx + 1) * cellsize, STARTY + acty * cellsize, STARTX + (actx + 1) * cellsize, STARTY + (acty + 1) * cellsize);
      p.Color = ((acty + 1) % 3 == 0) ? Color.Red : Color.Black;
      g.DrawLine(p, STARTX + actx * cellsize, STARTY + (acty + 1) * cellsize, STARTX + (actx + 1) * cellsize, STARTY + (acty + 1) * cellsize);

      // The selection changes only after the old borders are restored, because those lines are
      // computed from the old actx and acty.
      actx = x;
      acty = y;

      //codice per cella Corrente al colore nuovo
      p.Color = Color.Yellow;
      g.DrawLine(p, STARTX + actx * cellsize, STARTY + acty * cellsize, STARTX + (actx + 1) * cellsize, STARTY + acty * cellsize);
      g.DrawLine(p, STARTX + actx * cellsize, STARTY + acty * cellsize, STARTX + actx * cellsize, STARTY + (acty + 1) * cellsize);
      g.DrawLine(p, STARTX + (actx + 1) * cellsize, STARTY + acty * cellsize, STARTX + (actx + 1) * cellsize, STARTY + (acty + 1) * cellsize);
      g.DrawLine(p, STARTX + actx * cellsize, STARTY + (acty + 1) * cellsize, STARTX + (actx + 1) * cellsize, STARTY + (acty + 1) * cellsize);

      p.Dispose();
      g.Dispose();
    }

    private void Form1_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
    {

      //Codice di creazione della Griglia
      for (int i = 0; i < 10; i++)
      {
        Pen p;
        if (i % 3 == 0) p = new Pen(Color.Red);
        else p = new Pen(Color.Black);
        e.Graphics.DrawLine(p, STARTX + i * cellsize, STARTY, STARTX + i * cellsize, STARTY + 9 * cellsize);
        e.Graphics.DrawLine(p, STARTX, STARTY + i * cellsize, STARTX + 9 * cellsize, STARTY + i * cellsize);
        p.Dispose();
      }
      // Passing the current cell makes the restore pass and the yellow pass hit the same cell,
      // which puts the highlight back after a repaint.
      SelectCell(actx,acty);
      RefreshVals();
    }

    private void Form1_Load(object sender, System.EventArgs e)
    {
      // Runs the resize logic once, so cellsize and fontsize fit the starting client area before
      // the grid is first painted.
      Form1_Resize(sender,e);
    }


    private void Form1_Click(object sender, System.EventArgs e)
    {
    }

    private void Form1_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
    {
      // Pixels become cells by integer division: with cellsize 34, a click at (100, 50) gives
      // (90/34, 40/34) = (2, 1). Division truncates toward zero, so a click in the margin left of
      // or above the grid maps to 0, and results above 8 are dropped by SelectCell.
      SelectCell((e.X-STARTX) / cellsize,(e.Y-STARTY) / cellsize);
    }

    /// <summary>
    /// Erases the inside of one cell and draws v centred in colour cl. The rectangle starts one
    /// pixel inside the grid lines and drawing is clipped to it, so the borders and the highlight
    /// are left alone. Any v outside 1 to 9, such as 0, is drawn as a blank.
    /// </summary>
    private void WriteCell(int v, int x, int y, Color cl)
    {
      String s;

      Graphics g = this.CreateGraphics();
      Font f = new Font("Arial", fontsize);
      SolidBrush sb = new SolidBrush(this.BackColor);
      StringFormat sf = new StringFormat();
      Rectangle rc = new Rectangle(STARTX + x * cellsize + 1, STARTY + y * cellsize + 1, cellsize - 1, cellsize - 1);

      //pulisco la cella
      g.SetClip(rc);
      g.FillRectangle(sb, rc);

      //scrivo il numero
      sb.Color = cl;
      if (v <= 0 || v>9) s = " ";
      else s = v.ToString();
      sf.Alignment = sf.LineAlignment = StringAlignment.Center;
      g.DrawString(s, f, sb, rc, sf);

      f.Dispose();
      sb.Dispose();
      sf.Dispose();
      g.Dispose();
    }

    private void Form1_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
    {
      // Enter starts a solve, the same as the Solve button.
      if (e.KeyChar == '\r')
      {
        button1_Click(sender, e);
        e.Handled = true;
      }
      else
      {
        // Only the digits 0-9 and space edit the grid, and not while a solve runs. A typed '0'
        // stores 0, which is drawn as an empty cell.
        if ((e.KeyChar < '0' || e.KeyChar > '9') && e.KeyChar != ' ') return;
        if (oThread != null && oThread.IsAlive) return;

        if (actx != -1 && acty != -1)
        {
          if (e.KeyChar == ' ')
          {
            WriteCell(0, actx, acty, Color.Blue);
            val[actx, acty] = valorig[actx, acty] = 0;
          }
          else
          {
            WriteCell(e.KeyChar - '0', actx, acty,Color.Blue);
            // The key's offset from '0' is the digit, e.g. '7' - '0' = 7. Storing it in both
            // arrays makes it a given.
            val[actx, acty] = valorig[actx, acty] = e.KeyChar - '0';
          }
          e.Handled = true;
        }
      }
    }

    private void Form1_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
    {
      switch (e.KeyCode)
      {
        case Keys.Up: SelectCell(actx, acty - 1);
          break;
        case Keys.Down: SelectCell(actx, acty + 1);
          break;
        case Keys.Left: SelectCell(actx - 1, acty);
          break;
        case Keys.Right: SelectCell(actx + 1, acty);
          break;
      }
    }

    /// <summary>
    /// Finds the first empty cell, scanning column by column (x is the outer loop). If every cell
    /// is filled, it returns false with x and y both left at 9.
    /// </summary>
    private bool CercaVuota(out int x, out int y)
    {
      y = 0;
      for (x = 0; x < 9; x++)
      {
        for (y = 0; y < 9; y++)
          if (val[x, y] == 0) return true;
      }
      return false;
    }

    /// <summary>
    /// Picks the empty cell with the fewest candidates, so valdisp must first be filled by
    /// CalcolaDisp; on ties the first cell found is kept. mindisp starts at 10, above the maximum
    /// count of 9, so it is still 10 only when no cell is empty. A cell with 0 candidates wins
    /// outright, and the caller then has no digit to try and backtracks at once.
    /// </summary>
    private bool CercaVuotaDisp(out int x, out int y)
    {
      int mindisp = 10, bestx = 0, besty = 0;

      y = 0;
      for (x = 0; x < 9; x++)
      {
        for (y = 0; y < 9; y++)
        {
          if (val[x, y] == 0 && mindisp > valdisp[x, y, 0])
          {
            mindisp = valdisp[x, y, 0];
            bestx = x;
            besty = y;
          }
        }
      }
      if (mindisp != 10)
      {
        x = bestx;
        y = besty;
        return true;
      }
      return false;
    }

    /// <summary>
    /// Tests v against column x, row y and the 3x3 box, skipping the cell itself, so it can also
    /// check a value already placed at (x, y). The box origin is each coordinate rounded down to a
    /// multiple of 3: for (4, 7) it is (3, 6).
    /// </summary>
    private bool Compatibile(int v, int x, int y)
    {
      for (int i = 0; i < 9; i++)
      {
        if (val[x, i] == v && i != y) return false;
        if (val[i, y] == v && i != x) return false;
      }

      for (int i = 0; i < 3; i++)
      {
        for (int j = 0; j < 3; j++)
        {
          if ((x / 3) * 3 + i == x && (y / 3) * 3 + j == y)
          {
            continue;
          }
          if (val[(x / 3) * 3 + i, (y / 3) * 3 + j] == v) return false;
        }
      }

      return true;
    }

    /// <summary>
    /// Plain backtracking: the first empty cell gets each fitting digit in turn, the search
    /// recurses, and the cell goes back to 0 when the rest cannot be completed. It returns true
    /// with val solved, or false with val as it was.
    /// </summary>
    private bool SolveSudoku()
    {
      int x, y;

      if (!CercaVuota(out x, out y)) return true;
      for (int i = 1; i < 10; i++)
      {
        if (Compatibile(i, x, y))
        {
          val[x, y] = i;
          if (SolveSudoku()) return true;
          val[x, y] = 0;
        }
      }
      return false;
    }

    /// <summary>
    /// Fills valdisp for every empty cell: valdisp[x, y, v] is 1 where v is Compatibile there, and
    /// valdisp[x, y, 0] counts those v.
    /// </summary>
    private void CalcolaDisp()
    {
      for (int x = 0; x < 9; x++)
      {
        for (int y = 0; y < 9; y++)
        {
          if (val[x, y] != 0) continue;
          // The count is reset here, so a cell emptied by backtracking gets fresh entries on the
          // next call.
          valdisp[x, y, 0] = 0;
          for (int v = 1; v < 10; v++)
          {
            valdisp[x, y, v] = Compatibile(v, x, y) ? 1 : 0;
            valdisp[x, y, 0] += valdisp[x, y, v];
          }
        }
      }
    }

    /// <summary>
    /// Backtracking on the empty cell with the fewest candidates. Deeper calls leave valdisp of a
    /// filled cell alone, so this cell's candidates still hold after each failed branch.
    /// </summary>
    private bool SolveSudokuDisp()
    {
      int x, y;

      CalcolaDisp();
      // No empty cell left means the grid is complete.
      if (!CercaVuotaDisp(out x, out y)) return true;
      for (int i = 1; i < 10; i++)
      {
        if (valdisp[x, y, i] == 1)
        {
          ScriviPasso(i, x, y);
          if (SolveSudokuDisp()) return true;
          // The digit is undone before the next one is tried; after the last failure the cell is
          // left empty for the caller.
          ScriviPasso(0, x, y);
        }
      }
      return false;
    }

    /// <summary>
    /// Every solver write passes through here. With SlowMotion checked it also draws the step in
    /// black and pauses 50 ms, so undone steps show up as blanks.
    /// </summary>
    private void ScriviPasso(int v, int x, int y)
    {
      val[x, y] = v;
      if (!checkBox1.Checked) return;
      WriteCell(v, x, y, Color.Black);
      Thread.Sleep(50);
    }

    /// <summary>
    /// Each given is first checked against the others, and a conflict reports no solution at once,
    /// since the search tests digits only for empty cells.
    /// </summary>
    private void SolveSudokuDispStart()
    {
      for (int x = 0; x < 9; x++)
      {
        for (int y = 0; y < 9; y++)
        {
          if (val[x, y] != 0 && !Compatibile(val[x, y], x, y))
          {
            label1.Text = "No solution";
            return;
          }
        }
      }
      bool risolto = SolveSudokuDisp();
      // On failure val is back to the givens, because each failed branch resets its own cell.
      RefreshVals();
      label1.Text = risolto ? "Solved" : "No solution";
    }

    private void button1_Click(object sender, System.EventArgs e)
    {
      // A click while a solve runs is ignored, so oThread is the only thread filling the grid.
      if (oThread != null && oThread.IsAlive) return;
      // The solve runs on its own thread, so the form keeps handling input and paint events during
      // SlowMotion pauses.
      oThread = new Thread(new ThreadStart(SolveSudokuDispStart));
      oThread.Start();
      // Redraws the grid as it stands just after the thread starts.
      RefreshVals();
    }

    private void Form1_Resize(object sender, System.EventArgs e)
    {
      // Cell size is the smaller of the width less a 20-pixel margin and the height less that
      // margin and 100 pixels for the controls below, split into 9, and at least 1, as a click
      // divides by it. For the designer's 456x430 client area that is min(436, 310) / 9 = 34.
      cellsize = ((this.ClientSize.Width - 20 < this.ClientSize.Height - 20 - 100) ? this.ClientSize.Width - 20 : this.ClientSize.Height - 20 - 100) / 9;
      if (cellsize < 1) cellsize = 1;

      //calcolo fontsize

      Graphics g = this.CreateGraphics();
      // The font size steps down from 72 by 2, so 70 is the first size measured. The loop stops
      // once a measured "8" is no taller than a cell, or once the size reaches 4.
      fontsize = 72;
      SizeF sf;
      Font f = new Font("Arial", fontsize);

      do
      {
        fontsize -= 2;
        f.Dispose();
        f = new Font("Arial", fontsize);
        sf = g.MeasureString("8", f);
      }
      while (sf.Height > cellsize && fontsize>4);

      f.Dispose();
      g.Dispose();
      // Refresh repaints the grid at the new cellsize and fontsize.
      this.Refresh();
    }

    private void Form1_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
      // Aborts the solve thread as the form closes, if one was ever started.
      if (oThread!=null) oThread.Abort();

    }
  }
}
