using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Lorvara.Net.Web
{
	/// <summary>
	/// A form posted as multipart/form-data: the message's parts that are form fields.
	/// </summary>
	public class MultipartFormData : InternetMessagePart
	{
		public MultipartFormData(Stream strm, bool deep) : base(strm, deep)
		{ }

		/// <summary>
		/// The parts with a form-data disposition, in their order; none when the form has no parts.
		/// </summary>
		public IEnumerable<InternetMessagePart> FormData
			=> this.Parts?.Where(x => x.IsFormData) ?? Enumerable.Empty<InternetMessagePart>();
	}
}
