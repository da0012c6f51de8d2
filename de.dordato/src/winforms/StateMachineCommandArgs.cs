/*
 * Holds a command name and its arguments and formats them as a call, e.g. "Go" with arguments 1
 * and null gives "Go(1,);".
 */
using System;

namespace de.dordato.winforms
{
	public class StateMachineCommandArgs {
		public readonly String Command;
		public readonly object[] Args;
		public StateMachineCommandArgs(String sCommand, object[] oaArgs) {
			Command = sCommand;
			Args = oaArgs;
		}
		public override string ToString() {
			String ret = Command + "(";
			for (int i=0; i<Args.Length-1; i++) {
				ret += Args[i]?.ToString() + ",";
			}
			if (Args.Length > 0) {
				ret += Args[Args.Length-1]?.ToString();
			}
			ret += ");";
			return ret;
		}
	}
}
