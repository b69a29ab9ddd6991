using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using Norrorel.Framework.Scripting.Helpers;

namespace Norrorel.Framework.FendaLin;

/// <summary>
/// CompositionDtoList extends ReadOnlyCollection for CompositionDto objects.
/// </summary>
[ComVisible(true)]
public class CompositionDtoList : ReadOnlyCollection<CompositionDto>
{
	public CompositionDtoList(System.Collections.Generic.IList<CompositionDto> list) : base(list)
	{
	}
}

/// <summary>
/// CompositionDto is a special data transfer object that allows nesting inside itself.
/// </summary>
[ComVisible(true)]
public class CompositionDto
{
	public CompositionDto()
	{
	}

	public CompositionDto(string code, int value)
	{
		Code = code;
		Value = value;
	}

	public string Code { get; set; }

	[ComVisible(true)]
	public int Value { get; set; }

	[ComVisible(true)]
	public CompositionDto SubDto2()
	{
		return new CompositionDto();
	}

	[ComVisible(true)]
	public System.Collections.Generic.List<CompositionDto> SubDtoList { get; set; }

	[ComVisible(true)]
	public CompositionDto[] SubDtoArray { get; set; }
}
