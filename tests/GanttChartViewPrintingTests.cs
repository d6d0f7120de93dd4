using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using static DalvoZa.ProjectDataControlLibrary.Tests.GanttChartHost;
using static DalvoZa.ProjectDataControlLibrary.Tests.GanttChartViewEditingTests;

namespace DalvoZa.ProjectDataControlLibrary.Tests
{
	public class GanttChartViewPrintingTests
	{
		// Two tasks of one working day each, the second after the first.
		static TestTask[] Tasks()
		{
			return new[]
			{
				new TestTask { Name = "A", Start = Monday(8), Work = 8 },
				new TestTask { Name = "B", Start = Monday(8), Work = 8, Predecessors = "1" },
			};
		}

		/// <summary>
		/// Draws on a white bitmap of the size; gives the leftmost x of the bars' colour (-1 where
		/// there is none), the number of pixels drawn and the rightmost x of the bars' colour.
		/// </summary>
		static int[] Draw(Size size, Action<Graphics> draw)
		{
			using (var bitmap = new Bitmap(size.Width, size.Height))
			{
				using (var graphics = Graphics.FromImage(bitmap))
				{
					graphics.Clear(Color.White);
					draw(graphics);
				}
				var pixels = (from x in Enumerable.Range(0, size.Width) from y in Enumerable.Range(0, size.Height) select new { x, color = bitmap.GetPixel(x, y).ToArgb() }).ToList();
				var bars = pixels.Where(p => p.color == Color.LightSteelBlue.ToArgb()).Select(p => p.x).DefaultIfEmpty(-1);
				return new[] { bars.Min(), pixels.Count(p => p.color != Color.White.ToArgb()), bars.Max() };
			}
		}

		[Fact]
		public void PagesAreCountedAndPrintedGridFirst()
		{
			using (var host = new GanttChartHost(Tasks()))
			{
				var view = host.View;
				var grid = host.Grid;
				// A page holds the column headers and one row, the row headers and two columns, and
				// all the hours of the project.
				var page = new Rectangle(0, 0, grid.RowHeadersWidth + 200, grid.ColumnHeadersHeight + grid.Rows[0].Height);
				int across = (grid.Columns.Count + 1) / 2;
				Assert.Equal(2, view.GetPrintablePagesVerticalCount(page.Height));
				Assert.Equal(across, view.GetPrintableTaskTreeGridPagesHorizontalCount(page.Width));
				Assert.Equal(1, view.GetPrintableGanttChartPagesHorizontalCount(page.Width));
				Assert.Equal(across + 1, view.GetPrintablePagesHorizontalCount(page.Width));
				Assert.Equal(2 * across, view.GetPrintableTaskTreeGridPagesCount(page.Size));
				Assert.Equal(2, view.GetPrintableGanttChartPagesCount(page.Size));
				Assert.Equal(2 * across + 2, view.GetPrintablePagesCount(page.Size));

				// The grid pages come first, with no bar; then the chart's page of each row, whose
				// bar starts just after the row headers, the second a working day later.
				var pages = Enumerable.Range(0, 2 * across + 2).Select(i => Draw(page.Size, g => view.PrintPage(i, g, page))).ToList();
				Assert.All(pages.Take(2 * across), p => Assert.True(p[0] == -1 && p[1] > 0));
				Assert.InRange(pages[2 * across][0], grid.RowHeadersWidth, grid.RowHeadersWidth + 2);
				Assert.Equal(pages[2 * across][0] + 8 * 3, pages[2 * across + 1][0]);

				Assert.Equal(Draw(page.Size, g => view.PrintPage(0, g, page)), Draw(page.Size, g => view.DrawTasksTreeGrid(g, page.Size)));
				Assert.Equal(pages[2 * across], Draw(page.Size, g => view.DrawGanttChart(g, page.Size)));
			}
		}

		[Fact]
		public void ChartStripsAfterTheFirstStartAtTheirFirstHour()
		{
			// Two working days of A and, from 15:00 on the second, two hours of B.
			using (var host = new GanttChartHost(v => v.HourScale = 10, new TestTask { Name = "A", Start = Monday(8), Work = 16 }, new TestTask { Name = "B", Start = Monday(24 + 15), Work = 2 }))
			{
				var view = host.View;
				int left = host.Grid.RowHeadersWidth;
				// A strip holds twelve hours and a page one row: Monday and Tuesday morning on the
				// first strip, Tuesday from 13:00, after the lunch break, on the second.
				var page = new Rectangle(0, 0, left + 125, host.Grid.ColumnHeadersHeight + host.Grid.Rows[0].Height);
				Assert.Equal(2, view.GetPrintableGanttChartPagesHorizontalCount(page.Width));
				var a1 = Draw(page.Size, g => view.PrintGanttChartPage(0, 0, g, page));
				var a2 = Draw(page.Size, g => view.PrintGanttChartPage(1, 0, g, page));
				var b2 = Draw(page.Size, g => view.PrintGanttChartPage(1, 1, g, page));

				// A fills the first strip and its last four hours open the second; B starts two
				// hours into the second.
				Assert.InRange(a1[0], left, left + 2);
				Assert.InRange(a1[2], page.Width - 2, page.Width);
				Assert.InRange(a2[0], left, left + 2);
				Assert.InRange(a2[2], left + 40 - 2, left + 40);
				Assert.InRange(b2[0], left + 20, left + 22);
			}
		}

		static int PdfPages(string file)
		{
			var info = new ProcessStartInfo("pdfinfo", "\"" + file + "\"") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
			using (var process = Process.Start(info))
			{
				var match = Regex.Match(process.StandardOutput.ReadToEnd(), @"Pages:\s+(\d+)");
				process.WaitForExit();
				return match.Success ? int.Parse(match.Groups[1].Value) : 0;
			}
		}

		/// <summary>
		/// The folder where the CUPS PDF printer writes the current user's documents.
		/// </summary>
		static string PdfFolder()
		{
			var output = File.ReadAllLines("/etc/cups/cups-pdf.conf").Select(l => l.Trim()).Where(l => l.StartsWith("Out ")).Select(l => l.Substring(4).Trim()).DefaultIfEmpty("/var/spool/cups-pdf/${USER}").First();
			return output.Replace("${HOME}", Environment.GetFolderPath(Environment.SpecialFolder.UserProfile)).Replace("${USER}", Environment.UserName);
		}

		[Fact]
		public void PrintingSendsEveryPageToTheDefaultPrinter()
		{
			var folder = PdfFolder();
			Func<string[]> pdfs = () => Directory.Exists(folder) ? Directory.GetFiles(folder, "*.pdf") : new string[0];
			var before = pdfs();
			using (var host = new GanttChartHost(Tasks()))
			{
				var document = host.View.PrintDocument;
				Assert.True(document.PrinterSettings.IsDefaultPrinter);
				var margins = Size.Empty;
				int printed = 0;
				document.PrintPage += (sender, e) => { printed++; margins = e.MarginBounds.Size; };
				host.View.Print(false);
				Assert.True(printed > 2);
				Assert.Equal(host.View.GetPrintablePagesCount(margins), printed);

				// The printer writes its file a little later.
				string pdf = null;
				for (var end = DateTime.Now.AddSeconds(60); DateTime.Now < end && (pdf == null || PdfPages(pdf) == 0); Thread.Sleep(200))
					pdf = pdfs().Except(before).FirstOrDefault();
				Assert.NotNull(pdf);
				Assert.Equal(printed, PdfPages(pdf));
			}
		}

		static Control Find(Control parent, string text)
		{
			return parent.Text == text ? parent : parent.Controls.Cast<Control>().Select(c => Find(c, text)).FirstOrDefault(c => c != null);
		}

		/// <summary>
		/// Once a modal dialog is open and ready, clicks its controls with the texts in turn; a
		/// dialog still open five seconds later is closed, so that no test waits for it.
		/// </summary>
		static void ClickWhenOpen(Func<bool> ready, params string[] texts)
		{
			var timer = new System.Windows.Forms.Timer { Interval = 100 };
			int ticks = 0;
			timer.Tick += delegate
			{
				var dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
				if (dialog == null || !ready() && ++ticks < 50)
					return;
				timer.Dispose();
				if (!ready())
					dialog.Close();
				else
					foreach (var control in texts.Select(text => Find(dialog, text)))
					{
						var p = control.PointToScreen(Middle(control.ClientRectangle));
						Xdo(string.Format("mousemove {0} {1} click 1", p.X, p.Y));
					}
			};
			timer.Start();
		}

		[Fact]
		public void PreviewAndPageSetupShowThePrintDocument()
		{
			using (var host = new GanttChartHost(Tasks()))
			{
				var document = host.View.PrintDocument;
				var margins = Size.Empty;
				int printed = 0;
				bool ended = false;
				document.PrintPage += (sender, e) => { printed++; margins = e.MarginBounds.Size; };
				document.EndPrint += (sender, e) => ended = true;
				ClickWhenOpen(() => ended, "Close");
				host.View.PrintPreview();
				Assert.Equal(host.View.GetPrintablePagesCount(margins), printed);

				ClickWhenOpen(() => true, "L&andscape", "OK");
				host.View.PageSetup();
				Assert.True(document.DefaultPageSettings.Landscape);
			}
		}
	}
}
