/*
 * Smallest segment contract: write the segment's text into a caller-supplied StringBuilder.
 */
using System.Text;

namespace Voxtral.ViewModels;

public interface iTextSegmentBase
	{
	void appendText (StringBuilder stringBuilder);
	}
