/*
 * Pairs display text with an arbitrary tag object for a combo box; ToString returns the text, so
 * the list displays it.
 */
namespace CyvoDor
{
	internal class TsaComboBoxItem
	{
		private string content;
		private object tag;

		public string Content
		{
			get { return this.content; }
			set { this.content = value; }
		}

		public object Tag
		{
			get { return this.tag; }
			set { this.tag = value; }
		}

		public TsaComboBoxItem(string content, object tag)
		{
			this.content = content;
			this.tag = tag;
		}

		public override string ToString()
		{
			return this.content;
		}
	}
}
