/*
 * Tests for the ControlsLibrary controls: the three-state radio button, the frames drawn by the
 * check box and radio button, the preview box's fallback on an unsupported file, and how the phone
 * number box reads numbers and picks a country. Each test builds its controls in using blocks. The
 * phone tests share one static country table, and they simulate a paste by calling the masked text
 * box's non-public WndProc through reflection.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ControlsLibrary;
using ControlsLibrary.Controls;
using Xunit;

namespace Tests.ControlsLibrary
{
	public class ControlsTests
	{
		[Fact]
		public void RadioButtonGoesThroughItsThreeStates()
		{
			// The panel makes both radio buttons siblings, so checking the second one unchecks the
			// first.
			using (var panel = new Panel())
			{
				var first = new SwpRadioButton();
				var second = new SwpRadioButton();
				panel.Controls.AddRange(new Control[] { first, second });
				var changes = 0;
				first.SelectChanged += (s, e) => changes++;

				first.SelectState = TriSelectEnum.Preselected;
				Assert.True(first.Checked);
				Assert.Equal(1, changes);

				first.PerformClick();
				Assert.Equal(TriSelectEnum.Selected, first.SelectState);

				second.Checked = true;
				Assert.Equal(TriSelectEnum.Selected, second.SelectState);
				Assert.False(first.Checked);
				Assert.Equal(TriSelectEnum.Unselected, first.SelectState);
				// The count traces the first button: Preselected makes 1, the click to Selected
				// makes 2, and the drop to Unselected makes 3.
				Assert.Equal(3, changes);
			}
		}

		[Fact]
		public void CheckBoxAndRadioButtonShowTheirBitmaps()
		{
			var frame = Color.FromArgb(68, 68, 68).ToArgb();
			using (var checkBox = new SwcCheckBox { Size = new Size(60, 20), Checked = true, BackColor = Color.White })
			using (var radioButton = new SwpRadioButton { AutoSize = false, Size = new Size(60, 20), BackColor = Color.White })
			{
				foreach (var control in new Control[] { checkBox, radioButton })
				{
					using (var bitmap = new Bitmap(control.Width, control.Height))
					{
						control.DrawToBitmap(bitmap, new Rectangle(Point.Empty, control.Size));
						// Scans columns 0–15 and rows 2–17 of the 60×20 bitmap, where the
						// indicator frame is drawn.
						var boxPixels = Enumerable.Range(0, 16).SelectMany(x => Enumerable.Range(2, 16).Select(y => bitmap.GetPixel(x, y).ToArgb()));
						Assert.Contains(frame, boxPixels);
					}
				}
			}
		}

		[Fact]
		public void AFileThatNoPreviewerShowsEndsInNoPreviewAvailable()
		{
			using (var box = new ScPreviewBox())
			{
				// A one-byte ".txt" payload must fail, and ErrorState must then hold the name of
				// the message property.
				Assert.False(box.Preview(new byte[] { 65 }, ".txt"));
				Assert.Equal(nameof(box.MsgPreviewNoAvailable), box.ErrorState);
			}
		}

		/// <summary>
		/// Order matters, because the tests expect "RU" at index 1.
		/// </summary>
		private static readonly CountryPhoneCode[] Countries =
		{
			new CountryPhoneCode { CountryCode = "GB", PhoneCode = "+44", Country = "United Kingdom" },
			new CountryPhoneCode { CountryCode = "RU", PhoneCode = "+7", Country = "Russia", PhoneMask = "+7 (000) 000-00-00" },
		};

		[Fact]
		public void PastedPhoneNumberIsCleanedAndPicksItsCountry()
		{
			using (var box = new ScPhoneNumberBox())
			{
				box.LoadCountryPhoneCodes(Countries, null);
				var numberBox = box.Controls.OfType<MaskedTextBox>().Single();
				Clipboard.SetText("+7 (912) 345-67-89");
				// Reading Handle creates the window, so the message has a real target.
				var paste = Message.Create(numberBox.Handle, 0x0302, IntPtr.Zero, IntPtr.Zero);
				typeof(MaskedTextBox).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(numberBox, new object[] { paste });

				Assert.Equal(1, box.CountryCodeSelectedIndex);
				// Spaces, brackets and dashes are dropped, so "+7 (912) 345-67-89" becomes
				// "+79123456789" and its "+7" matches RU.
				Assert.Equal("+79123456789", box.Value);
			}
		}

		[Fact]
		public void AValueWithItsPhoneCodePicksItsCountry()
		{
			using (var box = new ScPhoneNumberBox())
			{
				box.LoadCountryPhoneCodes(Countries, null);
				box.Value = "+79123456789";

				Assert.Equal(1, box.CountryCodeSelectedIndex);
				Assert.Equal("+79123456789", box.Value);
			}
		}

		[Fact]
		public void NumberPastedBeforeAnyCountryIsLoadedIsKept()
		{
			using (var box = new ScPhoneNumberBox())
			{
				var numberBox = box.Controls.OfType<MaskedTextBox>().Single();
				Clipboard.SetText("(912) 345-67-89");
				var paste = Message.Create(numberBox.Handle, 0x0302, IntPtr.Zero, IntPtr.Zero);
				typeof(MaskedTextBox).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(numberBox, new object[] { paste });

				// With no countries loaded, the pasted digits are kept without a prefix.
				Assert.Equal("9123456789", box.Text);
			}
		}
	}
}
