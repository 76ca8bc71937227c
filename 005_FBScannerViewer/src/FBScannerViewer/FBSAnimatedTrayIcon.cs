/*
 * Draws 16x16 tray icons over a bordered checkerboard and swaps them into a NotifyIcon: three cyan
 * bars sized from percentage values, a cyan cross for the disconnected state, or a pulsing red
 * disc for the denied state. MakeNewIcon and MakeDisconnectedIcon first stop any denied animation,
 * which BeginDeniedIcon runs on a 100 ms thread-pool timer. Each swap records the shown bar
 * lengths in m_aiProcPrev, so MakeNewIcon can skip redrawing when nothing changed. The replaced
 * icon's native handle is destroyed, because Icon.FromHandle does not own the handle that GetHicon
 * created.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Collections;
using System.Threading;
using System.Drawing;

using FBScannerPublic;

namespace FBScannerViewer
{
  public class FBSAnimatedTrayIcon
  {
    /// <summary>
    /// Frees the HICON that Bitmap.GetHicon allocated; an Icon made by FromHandle leaves this to
    /// the caller.
    /// </summary>
    [DllImport("user32.dll", CharSet = CharSet.Auto)]
    private static extern bool DestroyIcon(IntPtr handle);

    /// <summary>
    /// Number of bars; the last bar also collects every value beyond the first two.
    /// </summary>
    private const int m_iCount = 3;
    /// <summary>
    /// Longest bar in pixels, the length that 100 maps to.
    /// </summary>
    private const int m_iLength = 14;
    /// <summary>
    /// Bar lengths in pixels of the icon now shown. After a cross or disc is drawn these entries
    /// are -1, which matches no real length, so the next MakeNewIcon always redraws.
    /// </summary>
    private int[] m_aiProcPrev = new int[] { -1, -1, -1 };
    private Bitmap m_bmBackGround = null;

    public static Random m_oRnd = new Random();
    private System.Threading.Timer m_timer = null;
    private NotifyIcon m_notifyIcon = null;
    /// <summary>
    /// Shared by all instances; counts icon swaps.
    /// </summary>
    public static int m_iIconCount = 0;
    /// <summary>
    /// Pulse phase of the denied disc, bouncing between 0 and 4.
    /// </summary>
    private int m_iIconY = 0;
    private int m_iIconYStep = 1;

    public FBSAnimatedTrayIcon()
    {
      Init_MakeBackGround();
    }

    private void Init_MakeBackGround()
    {
      m_bmBackGround = new Bitmap(16, 16);

      int iWid = m_bmBackGround.Width;
      int iHgh = m_bmBackGround.Height;

      bool bCol = true;
      bool bRow = true;

      int x, y;

      // Interior pixels 1..14 form a checkerboard: black where x and y have the same parity, dark
      // blue otherwise.
      for (x = 1; x < iWid - 1; x++)
      {
        bRow = (x & 1) == 1;
        for (y = 1; y < iHgh - 1; y++)
        {
          bCol = (y & 1) == 1;
          if (bRow == bCol)
            m_bmBackGround.SetPixel(x, y, Color.FromArgb(0, 0, 0)); // Background
          else
            m_bmBackGround.SetPixel(x, y, Color.FromArgb(0, 0, 128)); // Maze
        }

        // Top row is gray; y is 15 after the inner loop, so the bottom row is white.
        m_bmBackGround.SetPixel(x, 0, Color.FromArgb(128, 128, 128));
        m_bmBackGround.SetPixel(x, y, Color.FromArgb(255, 255, 255));
      }
      for (y = 0; y < iHgh; y++)
      {
        m_bmBackGround.SetPixel(0, y, Color.FromArgb(128, 128, 128));
        // x is 15 after the outer loop, so this paints column 14 white, while column 0 is gray.
        m_bmBackGround.SetPixel(x - 1, y, Color.FromArgb(255, 255, 255));
      }

    }

    private int ProcToPixel(int i_)
    {
      // Converts an integer percentage to pixels, clamped to 0..14; e.g. 50 gives 700/100 = 7, and
      // 150 gives 21, which clamps to 14.
      int iRes = i_ * m_iLength / 100;
      if (iRes > m_iLength)
        iRes = m_iLength;
      if (iRes < 0)
        iRes = 0;

      return iRes;
    }

    private bool MakeProc(int[] ai_Proc, out int[] ai_Res)
    {
      ArrayList oProcList = new ArrayList();
      ai_Res = new int[m_iCount];

      int i;
      for (i = 0; i < m_iCount; i++)
        ai_Res[i] = 0;

      // Positive values are inserted in descending order, and a value equal to one already listed
      // goes after it; zero and negative values are dropped.
      foreach (int iProc in ai_Proc)
      {
        if (iProc > 0)
        {
          for (i = 0; i < oProcList.Count; i++)
          {
            int iProcCur = (int)oProcList[i];
            if (iProc > iProcCur)
            {
              oProcList.Insert(i, iProc);
              break;
            }
          }
          if (i >= oProcList.Count)
            oProcList.Add(iProc);
        }
      }

      // The two largest values keep their own slots and the rest are summed into the last; e.g.
      // {10, 60, 30, 20} becomes {60, 30, 30}, then pixels {8, 4, 4}.
      for (i = 0; i < oProcList.Count; i++)
        if (i < m_iCount - 1)
          ai_Res[i] = (int)oProcList[i];
        else
          ai_Res[m_iCount - 1] += (int)oProcList[i];

      for (i = 0; i < m_iCount; i++)
        ai_Res[i] = ProcToPixel(ai_Res[i]);

      // True only if some pixel length differs from the icon now shown.
      bool bRes = false;
      for (i = 0; i < m_iCount; i++)
      {
        if (ai_Res[i] > m_iLength)
          ai_Res[i] = m_iLength;
        if (ai_Res[i] != m_aiProcPrev[i])
          bRes = true;
      }
      return bRes;
    }

    public bool MakeDisconnectedIcon(NotifyIcon NotifyIcon_)
    {
      try
      {
        EndDeniedIcon();

        int[] aiProcCur = new int[m_iCount];
        int i;
        for (i = 0; i < aiProcCur.Length; i++)
          aiProcCur[i] = -1;

        Icon oIconOld = NotifyIcon_.Icon;

        // The -1 entries make the next MakeNewIcon redraw the bars whatever its input.
        m_aiProcPrev = aiProcCur;
        Icon oIconNew = MakeDisconnectedGr();
        NotifyIcon oNotifyIcon = NotifyIcon_;
        if (oNotifyIcon == null)
          return false;
        if (oIconNew != null)
          oNotifyIcon.Icon = oIconNew;

        if (oIconOld != null)
          DestroyIcon(oIconOld.Handle);

        m_iIconCount++;

      }
      catch (Exception)
      {
      }
      return true;

    }

    private void OnTimer(Object state)
    {
      if (m_notifyIcon != null)
        MakeDeniedIcon_Refresh(ref m_notifyIcon);
    }

    public void BeginDeniedIcon(ref NotifyIcon NotifyIcon_)
    {
      m_notifyIcon = NotifyIcon_;
      // Fires every 100 ms on a thread-pool thread, first after 100 ms, so refreshes run off the
      // UI thread.
      m_timer = new System.Threading.Timer(OnTimer, this, 100, 100);
    }

    public void EndDeniedIcon()
    {
      if (m_timer == null)
        return;
      m_timer.Dispose();
      m_timer = null;
      m_notifyIcon = null;
    }

    private void MakeDeniedIcon_Refresh(ref NotifyIcon NotifyIcon_)
    {
      try{
        // The phase runs 1,2,3,4,3,2,1,0,1..., so one full pulse takes eight ticks, 800 ms.
        if (m_iIconY == 4)
          m_iIconYStep = -1;

        if (m_iIconY == 0)
          m_iIconYStep = 1;

        m_iIconY += m_iIconYStep;
        int[] aiProcCur = new int[m_iCount];
        int i;
        for (i = 0; i < aiProcCur.Length; i++)
          aiProcCur[i] = -1;

        Icon oIconOld = NotifyIcon_.Icon;

        m_aiProcPrev = aiProcCur;
        Icon oIconNew = MakeDeniedGr();


        if (oIconNew != null)
          NotifyIcon_.Icon = oIconNew;

        if (oIconOld != null)
          DestroyIcon(oIconOld.Handle);

        m_iIconCount++;

}catch(Exception are)
{
  MyError.ErrorLog("Exception: " + are);
}
    }

    public bool MakeNewIcon(int[] ai_Proc, ref NotifyIcon NotifyIcon_)
    {
      try
      {
        EndDeniedIcon();

        int[] aiProcCur = new int[m_iCount];
        // If the bar lengths are unchanged, the current icon stays in place and false is returned.
        if (!MakeProc(ai_Proc, out aiProcCur))
          return false;

        Icon oIconOld = NotifyIcon_.Icon;

        m_aiProcPrev = aiProcCur;
        Icon oIconNew = MakeGr();


        if (oIconNew != null)
          NotifyIcon_.Icon = oIconNew;

        if (oIconOld != null)
          DestroyIcon(oIconOld.Handle);

        m_iIconCount++;

}catch(Exception are)
{
  MyError.ErrorLog("Exception: " + are);
}
      // Also returns true when an exception was logged.
      return true;

    }

    private Icon MakeGr()
    {
      Bitmap oBm = new Bitmap(m_bmBackGround);

      int iWid = oBm.Width;
      int iHgh = oBm.Height;
      int x, y;
      for (int i = 0; i < m_iCount; i++)
      {
        int iLen = m_aiProcPrev[i];
        if (iLen > m_iLength)
          iLen = m_iLength;

        // Bar i fills rows 2+4i to 4+4i (2–4, 6–8, 10–12) and columns 1 to iLen-1, so a length of
        // 7 lights six pixels, and 0 or 1 lights none.
        for (y = 2 + 4 * i; y < 2 + 4 * i + 3; y++)
          for (x = 1; x < iLen; x++)
            oBm.SetPixel(x, y, Color.FromArgb(0, 255, 255));
      }
      IntPtr iIntPtr = oBm.GetHicon();
      Icon oIcon = null;
      oIcon = System.Drawing.Icon.FromHandle(iIntPtr);
      oBm.Dispose();
      return oIcon;
    }


    private Icon MakeDisconnectedGr()
    {
      Bitmap oBm = new Bitmap(m_bmBackGround);

      int iWid = oBm.Width;
      int iHgh = oBm.Height;

      int x0 = 3;
      int y0 = 3;
      iWid = 8;

      int i;
      // Two cyan diagonals, (3,3) to (11,11) and (11,3) to (3,11), form a cross.
      for (i = 0; i < 9; i++)
      {
        oBm.SetPixel(x0 + i, y0 + i, Color.FromArgb(0, 255, 255));
        oBm.SetPixel(x0 + iWid - i, y0 + i, Color.FromArgb(0, 255, 255));
      }
      IntPtr iIntPtr = oBm.GetHicon();
      Icon oIcon = null;
      oIcon = System.Drawing.Icon.FromHandle(iIntPtr);
      oBm.Dispose();
      return oIcon;
    }
    
    private Icon MakeDeniedGr()
    {
      Bitmap oBm = new Bitmap(m_bmBackGround);

      int iWid = oBm.Width;
      int iHgh = oBm.Height;

      int iRad = 5;

      int x0 = 7;
      int y0 = 7;
      int x, y;
      int iBright, iRR, iGG;
      double dCoef;
      for (x = -iRad; x <= iRad; x++)
        for (y = -iRad; y <= iRad; y++)
        {
          // dCoef is the squared distance over 25, so only points with x²+y² < 25 are drawn: a
          // disc of radius 5 around (7,7).
          dCoef = ((double)x * (double)x + (double)y * (double)y) / ((double)iRad * (double)iRad);
          if (dCoef >= 1.0)
            continue;
          iBright = (int)(dCoef * 160);
          // Red falls toward the rim and by 30 per phase step; e.g. the centre's 295 clamps to 255
          // at phase 0 and is 175 at phase 4. Green and blue stay between 10 and 29.
          iRR = 255 - iBright - m_iIconY*30 + 40;
          if (iRR > 255) iRR = 255;
          iGG = 10 + iBright / 8;
          oBm.SetPixel(x0 + x, y0 + y, Color.FromArgb(iRR, iGG, iGG));
        }

      IntPtr iIntPtr = oBm.GetHicon();
      Icon oIcon = null;
      oIcon = System.Drawing.Icon.FromHandle(iIntPtr);
      oBm.Dispose();
      return oIcon;
    }
  }
}
