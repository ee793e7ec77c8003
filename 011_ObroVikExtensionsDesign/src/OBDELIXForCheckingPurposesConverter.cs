/*
 * A type converter that reports every conversion as possible but handles only strings itself. It
 * passes strings through unchanged and remembers the last string converted from in NewValue.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using EnvDTE;

namespace ObroVik.Extensions.Design
{
	/// <summary>
	/// Type converter that passes string values through unchanged.
	/// </summary>
	internal class OBDELIXForCheckingPurposesConverter : TypeConverter
	{
		#region OBDELIXProgIdConverter Members

		private string newValue = string.Empty;

		public OBDELIXForCheckingPurposesConverter()
		{

		}

		#endregion

		#region TypeConverter Members

		/// <summary>
		/// Returns true for any type, yet ConvertTo handles only string to string. Every other pair
		/// goes to the base, which throws NotSupportedException unless the target is string.
		/// </summary>
		public override bool CanConvertTo(ITypeDescriptorContext context, Type sourceType)
		{
			return true;
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{

            if ((destinationType == typeof(string)) && value is string)
			{
                return (string)(value);
			}
			return base.ConvertTo(context, culture, value, destinationType); 
		}


		/// <summary>
		/// Claims any source type. A non-string value goes to the base ConvertFrom, which throws
		/// NotSupportedException.
		/// </summary>
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			return true;
		} 

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			if (value is string)
			{
                // The incoming string is stored before it is returned, so NewValue reflects the
                // last string that was converted.
                this.newValue = (string)(value);
                return newValue;
			}
			return base.ConvertFrom(context, culture, value);
		}

		#endregion

        public string NewValue
        {
            set 
            {
                newValue = value;
            }
            get
            {
                return newValue;
            }
        }
    }
}
