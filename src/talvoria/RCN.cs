/*
 * Parses and formats dates with a fixed-width pattern in which y, M, d, H, m, s and S mark the
 * digit positions of each field.
 */
using System;

namespace talvoria{
internal sealed class RCN
{
	internal RCN()
		: this("")
	{
	}
	private string pattern="";
	internal RCN(string format)
	{
		pattern=format;
	}
	/// <summary>
	/// Each marked character adds the next decimal digit to its field, and other pattern characters
	/// are skipped without checking the input. With the pattern HH:mm, the text 09:30 gives hour 9
	/// and minute 30. Fields not in the pattern stay 0, and the DateTime constructor rejects a
	/// month or day of 0.
	/// </summary>
	public DateTime M(string value)
	{
		if(value.Length!=pattern.Length)
		{
			throw (new Exception());
		}
		int year=0;
		int month=0;
		int day=0;
		int hour=0;
		int minute=0;
		int second=0;
		int millisecond=0;
		for(int i=0;i<pattern.Length;i++)
		{
			switch(pattern[i])
			{
			case 'y':
				year=(year*10)+int.Parse(value[i]+"");
				break;
			case 'M':
				month=(month*10)+int.Parse(value[i]+"");
				break;
			case 'd':
				day=(day*10)+int.Parse(value[i]+"");
				break;
			case 'H':
				hour=(hour*10)+int.Parse(value[i]+"");
				break;
			case 'm':
				minute=(minute*10)+int.Parse(value[i]+"");
				break;
			case 's':
				second=(second*10)+int.Parse(value[i]+"");
				break;
			case 'S':
				millisecond=(millisecond*10)+int.Parse(value[i]+"");
				break;
			}

		}
		return new DateTime(year,month,day,hour,minute,second,millisecond);
	}
	public void D(string format)
	{
		pattern=format;
	}
	public string L(DateTime date)
	{	
		// S becomes f so that the same pattern works as a .NET custom format string, where f
		// stands for fractional seconds.
		return string.Format("{0:"+pattern.Replace('S','f')+"}",date);
	}
}
}
