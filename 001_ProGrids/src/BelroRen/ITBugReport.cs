/*
 * Holds the fields of one bug report: its title, reporter email, description, category and URL.
 */
namespace BelroRen
{
	public struct ITBugReport
	{
		public string Title;
		public string Email;
		public string Description;
		public string Category;
		public string URL;
	}
}
