/*
 * Signer entries reuse TsaComboBoxItem unchanged, adding no members of their own.
 */
namespace CyvoDor
{
	internal class SignerComboBoxItem : TsaComboBoxItem
	{
		/// <summary>
		/// Content and tag go straight to the base constructor.
		/// </summary>
		public SignerComboBoxItem(string content, object tag)
			: base(content, tag)
		{
		}
	}
}
