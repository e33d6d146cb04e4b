/*
 * Declares a command kind enumeration whose only member is GetIndenity.
 */
using System.Windows.Forms;

using System.EnterpriseServices;
using Support;


namespace RegComPlus
	{
	public enum iCommandType
		{
		GetIndenity
		}
	}
