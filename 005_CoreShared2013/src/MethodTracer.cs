using System;
using System.Reflection;
using System.Diagnostics;
using System.Text;

namespace CoreShared2013
{

/// <summary>
/// Meant for a using block: the constructor logs entry and indents, Dispose unindents and logs
/// exit, so each must run exactly once per scope.
/// </summary>
public class MethodTracer : IDisposable
{
	private object _ReturnObject = null;

	/// <summary>
	/// Use this constructor to trace a method that returns a null
	/// </summary>
	public MethodTracer()
	{
		Logger.Info(">> " + this.GetPreamble());
		Trace.Indent();
	}

	/// <summary>
	/// Use this constructor to track a method that returns an object
	/// </summary>
	/// <param name="returnObject">
	/// The name of the return object
	/// </param>
	public MethodTracer(Object returnObject)
	{
		_ReturnObject = returnObject;
		Logger.Info(">> " + this.GetPreamble());
		Trace.Indent();
	}

	/// <summary>
	/// This is the IDisposable implementation; it gets called
	/// when the the using statement is exited
	/// </summary>
	public void Dispose()
	{
		// Unindent comes first so the exit line matches the indentation of the entry line.
		Trace.Unindent();

		StringBuilder outString = new StringBuilder();

		outString.Append("<< ");
		outString.Append(this.GetPreamble());
		// The stored return object is appended on exit only when non-null.
		if(_ReturnObject != null)
			outString.Append(_ReturnObject.ToString());

		Logger.Info(outString.ToString());
	}

	/// <summary>
	/// This method builds the debug Trace output for the method entry and exits
	/// </summary>
	private string GetPreamble()
	{
		StringBuilder info = new StringBuilder();

		StackTrace trace = new StackTrace();
		StackFrame frame;
		MethodBase method;
		string fullName;

		int i = 0;
		//get the current frame out of the stack trace and
		//tie together the name of the class and the executing method
		do
		{
			// Starts at frame 1 and keeps walking past framework (System*) and MethodTracer
			// frames, so the logged name is the traced caller's method.
			i++;	//skip the first frame -- it is us
			frame = trace.GetFrame(i);
			method = frame.GetMethod();
			fullName = method.ReflectedType.FullName;
		} while (fullName.StartsWith("System") || fullName.EndsWith("MethodTracer"));
		
		info.Append(fullName);
		info.Append(".");

		info.Append(method.Name);
		info.Append("( ");

		ParameterInfo[] param = method.GetParameters();
		// Parameters are listed as "Type name", comma separated, e.g. "( String key, Int32 count
		// )".
		for (int j = 0; j < param.Length; j++)
		{
			info.Append(param[j].ParameterType.Name);
			info.Append(" ");
			info.Append(param[j].Name);
			if (j + 1 != param.Length)
				info.Append(", ");
		}

		info.Append(" ) ");

		return info.ToString();
	}
}
}
