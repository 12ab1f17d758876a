using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;

namespace WSUSDiagAgent.Controls
{
	/// <summary>
	/// A numeric up down control.
	/// </summary>
	public partial class NumericUpDown : UserControl
	{
		#region "Variables"

		private int _value;
		private int _minimum;
		private int _maximum = 100;

		#endregion "Variables"
		#region "Constructors"

		/// <summary>
		/// Typed and pasted text is checked before it reaches the box; it must leave a parsable
		/// integer.
		/// </summary>
		public NumericUpDown()
		{
			InitializeComponent();

			// Restricting pasting and allowed chars to digits
			txtBox.AddHandler(DataObject.PastingEvent, new DataObjectPastingEventHandler(this.DataPasting));
			txtBox.PreviewTextInput += new TextCompositionEventHandler(NumericTextBox_PreviewTextInput);
		}

		#endregion "Constructors"

		#region "Properties"

		public int Value
		{
			get { return _value; }
			set
			{				
				// Value belongs to the <Minimum,Maximum>				
				if (value < this.Minimum) value = this.Minimum;
				// e.g. with Minimum 0 and Maximum 100, setting 150 stores 100 and shows "100".
				if (value > this.Maximum) value = this.Maximum;

				// The text box is updated only when it exists; _value is stored either way.
				if (txtBox != null)
					txtBox.Text = value.ToString();

				_value = value;
			}
		}

		/// <summary>
		/// Minimum value loweratble through the control, default 0
		/// </summary>
		public int Minimum
		{
			get { return _minimum; }
			set
			{
				// Minimum has to be <= Maximum
				if (value > Maximum) value = Maximum;
				_minimum = value;				
				// Re-applying Value pulls the current value up to the new minimum, e.g. setting
				// Minimum to 10 while Value is 4 gives Value 10.
				Value = Math.Max(_minimum, this.Value);
			}
		}

		/// <summary>
		/// Maximum value raisable through the control, default 100
		/// </summary>
		public int Maximum
		{
			get 
			{ 
				return _maximum; 
			}
			set
			{
				// Minimum has to be <= Maximum
				if (value < this.Minimum) value = this.Minimum;
				_maximum = value;
				Value = Math.Min(_maximum, this.Value);
			}
		}

		#endregion "Properties"

		#region "Events handling"

		private void txtBox_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			switch (e.Key)
			{
				case Key.Down:
					Decrement();
					// Marked handled so the arrow keys do not also move the caret.
					e.Handled = true;
					break;
				case Key.Up:
					Increment();
					e.Handled = true;
					break;
				default:
					break;
			}
		}

		private void btnUp_Click(object sender, RoutedEventArgs e)
		{
			Increment();
		}

		private void btnDown_Click(object sender, RoutedEventArgs e)
		{
			Decrement();
		}

		private void Increment()
		{
			Value = Math.Min(_maximum, this.Value + 1);
			txtBox.SelectAll();
		}

		private void Decrement()
		{
			Value = Math.Max(_minimum, this.Value - 1);
			txtBox.SelectAll();
		}

		private void txtBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			txtBox.SelectAll();
		}

		private void txtBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			ValidateText();
		}

		/// <summary>
		/// Typing control
		/// </summary>
		private void NumericTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			// Checks the text as it would look after the keystroke, e.g. "12" plus "a" gives "12a"
			// and is rejected. A lone "-" does not parse, so a minus sign cannot be typed into an
			// empty box.
			e.Handled = !IsTextNumeric(e.Text);
		}

		/// <summary>
		/// Pasting control
		/// </summary>
		private void DataPasting(object sender, DataObjectPastingEventArgs e)
		{
			// Discard any pasting of non numeric txt.
			var clipboard = e.DataObject.GetData(typeof(System.String)) as System.String;
			if (!IsTextNumeric(clipboard))
			{
				e.CancelCommand();
				e.Handled = true;
			}
		}

		private void ValidateText()
		{
			int txtValue = 0;
			// Unparsable or empty text gives 0, which the Value setter then clamps, e.g. to 5 when
			// Minimum is 5.
			Int32.TryParse(txtBox.Text, out txtValue);
			this.Value = txtValue;
		}

		/// <summary>
		/// Checks whether the ang new String is a number.
		/// </summary>
		private bool IsTextNumeric(string newText)
		{
			// New text would be a mix of original one where
			//    original selection would be first removed,
			//    new text would have been inserted then.
			string resultText = txtBox.Text.Remove(txtBox.SelectionStart, txtBox.SelectionLength);
			resultText = resultText.Insert(txtBox.SelectionStart, newText);

			int parsed = 0;
			return Int32.TryParse(resultText, out parsed);
		}

		#endregion 
	}
}
