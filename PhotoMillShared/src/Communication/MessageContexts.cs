/*
 * Dotted key strings for customer fields (first name, last name, email, email confirmation and
 * phone), shared as static readonly values.
 */
namespace Priveria.PhotoMill.Communication
{
	public static class MessageContexts
	{
		public static readonly string CustomerNameFirst = "Customer.NameFirst";
		public static readonly string CustomerNameLast = "Customer.NameLast";
		public static readonly string CustomerEmail = "Customer.Email";
		public static readonly string CustomerEmailConfirmation = "Customer.EmailConfirmation";
		public static readonly string CustomerPhone = "Customer.Phone";
	}
}
