using System;
using System.Collections;


namespace Calteto.EvviRio
{
	/// <summary>
	/// Menu tree node that carries launch parameters.
	/// </summary>
	public class CaltetoMenuParamNode : MenusNode
	{
		public const string BASIC_PARAM_NAME = "parameter";

		/// <summary>
		/// Terminate each parameter value before reading it from params list.
		/// </summary>
		protected const char PARARM_TERMINATER = '.';

		/// <summary>
		/// Links parameter names and values. 
		/// </summary>
		protected System.Collections.Specialized.OrderedDictionary _Params = new System.Collections.Specialized.OrderedDictionary (2);
		
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="DisplayText">Node display caption.</param>
		/// <param name="ToolTipText">Node tip caption.</param>
		public CaltetoMenuParamNode(string DisplayText, string ToolTipText, string[] Params) : base (DisplayText, ToolTipText)
		{
			if (Params !=null)
				foreach (string param in Params)
					_Params.Add(param, param);
		}
		
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="DisplayText">Node display caption.</param>
		/// <param name="ToolTipText">Node tip caption.</param>
		protected CaltetoMenuParamNode(string DisplayText, string ToolTipText) : base (DisplayText, ToolTipText)
		{}

		public void AddParamter (string ParamName, string ParamValue)
		{
			_Params.Add (ParamName, ParamValue);
		}

		public virtual string ParameterString
		{
			get 
			{
				string ret = string.Empty;
				foreach (string param in _Params.Values)
				{
					ret += param + PARARM_TERMINATER;
				}
				if (ret != string.Empty)
					ret = ret.Substring (0, ret.Length - 1);
				return ret;
			}
		}

		public string AllParameterStrings
		{
			get
			{
				Diagnostics.CaltetoDiag.ProgTraceEnter();
				string ret = string.Empty;
				try
				{
					MenusNode node;
					for (node = this; node != null; node = (MenusNode)node.Parent)
						if (node is CaltetoMenuParamNode)
						{
							string s = ((CaltetoMenuParamNode)node).ParameterString;
							if (s != string.Empty)
								ret +=  s + PARARM_TERMINATER;
						}
					if (ret != string.Empty)
						ret = ret.Substring (0, ret.Length - 1);
				}
				finally
				{ Diagnostics.CaltetoDiag.ProgTraceLeave(); }
				return ret;
			}
		}
	}
}
