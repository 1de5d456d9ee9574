namespace prirovik.utils.db.impl
{

	internal static class Helpers
	{
		public static string TableSource(string schema, string table)
		{
			return string.IsNullOrEmpty(schema) ? QuoteName(table) : string.Format("{0}.{1}", QuoteName(schema), QuoteName(table));
		}

		/// <summary>
		/// Brackets a name and doubles every closing bracket inside it, so a]b becomes [a]]b]; null
		/// gives [].
		/// </summary>
		public static string QuoteName(string name)
		{
			return "[" + (name ?? string.Empty).Replace("]", "]]") + "]";
		}
	}

}
