/*
 * Maps metadata hint names to the context parameter names used for them; for example, Company
 * becomes FileCompany, while FileSize and FileName map to themselves.
 */
namespace Caltavex
{
    public static class MetaDataHints
    {
        public const string Author = "Author";
        public const string Size = "FileSize";
        public const string Company = "Company";
        public const string Title = "Title";
        public const string Template = "Template";
        public const string Subject = "Subject";
        public const string Name = "FileName";


        public static string ToContextParam(string hint)
        {
            switch (hint)
            {
                // The cases use the constants above, so a hint must match their exact text,
                // including case.
                case Author:
                    return "AuthorUserName";
                case Size:
                    return "FileSize";
                case Company:
                    return "FileCompany";
                case Title:
                    return "FileTitle";
                case Template:
                    return "FileTemplate";
                case Subject:
                    return "FileSubject";
                case Name:
                    return "FileName";
                // Any other hint, such as Pages, is returned unchanged rather than rejected.
                default:
                    return hint;
            }
        }
    }
}
