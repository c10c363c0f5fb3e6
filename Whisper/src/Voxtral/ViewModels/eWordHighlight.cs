/*
 * Word highlighting modes shown with Description texts; None is zero, so a default value disables
 * highlighting.
 */
using System.ComponentModel;
using Whisper.ViewModels;
using Whisper;
using Whisper.Capture;
using System.Buffers;
using System.Buffers.Text;

namespace Voxtral.ViewModels;
public enum eWordHighlight : byte
	{
	[Description("Disable highlighting")] None = 0,

    [Description("Average probability")]
	ProbAverage,

    [Description("Minimum probability")]
	ProbMinimum,
	}
