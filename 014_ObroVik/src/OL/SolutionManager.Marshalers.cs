namespace ObroVik.OL
{
	internal partial class SolutionManager
	{
		/// <summary>
		/// The custom marshaler that turns a COM IEnumVARIANT into an IEnumerator (References'
		/// GetEnumerator).
		/// </summary>
		internal const string CustomMonikerMarshaler = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a";
	}
}
