////////////////////////////////////////////////////////////////////
using System;
using System.Dynamic;
using System.Security;
//=======================================[ ObvoRia ]=====[ WZCApiResult ]=

using ObvoRia.SiteSvc;

namespace ObvoRia
{                                              /* API Reporting Data Members */
	// WebCallApi<TMethod> fills this for return from API method
	internal class WZCApiResult	: IWZCApiResult
	{
		internal WZCApiResult() {}
		internal WZCApiResult(Exception ex)
		{
			// Routes through RepresentException so a null exception leaves Status at its default
			// instead of marking the result as failed.
			RepresentException(ex);
		}
		public CallStatus Status                { get; set; }
		public int        ServerErrorId         { get; set; }
		public string     ServerMessage         { get; set; }
		public string     ServerStatus          { get; set; }
		public Exception  exception             { get; set; }

		/// <summary>
		/// True only for CallStatus.OK; an Exception status or any other status reads as not OK.
		/// </summary>
		public bool OK
		{
			get { return Status == CallStatus.OK; }
		}

		/// <summary>
		/// Status changes only for a non-null exception, but the exception field is always
		/// overwritten, so passing null clears a stored exception without resetting Status.
		/// </summary>
		public void RepresentException(Exception ex)
		{
			if(ex   != null ) Status = CallStatus.Exception;
			exception = ex;
		}
	}
}
namespace ObvoRia
{
	// Here for API Method Failure(s)
	internal class InitResultException : WZCApiResult, IInitResult
	{
		/// <summary>
		/// Carries a failure in place of a real init result; every data member reads empty or zero
		/// so callers never get null from it.
		/// </summary>
		internal InitResultException(Exception e)
		{
			RepresentException(e);
		}

		public string       FileID          { get { return string.Empty; } }
		public string       RemoteFileName  { get { return string.Empty; } }
		public string       RecipientUrl    { get { return string.Empty; } }
		public string       SenderUrl       { get { return string.Empty; } }
		public string       ConfigUrl       { get { return string.Empty; } }
		public long         BlockSize       { get { return 0;            } }
		public long         Offset          { get { return 0;            } }
	}
}

namespace ObvoRia
{                                              /* API Reporting Data Members */
	// WebCallApi<TMethod> fills this for return from API method
	internal class CommandResult : ClientResult, ICommandResult1
	{
		public IDataPairList   Data        { get; set; }
	}
}
namespace ObvoRia
{                                              /* API Reporting Data Members */
	// WebCallApi<TMethod> fills this for return from API method
	internal class LoginResult : ClientResult, ILoginResult1
	{
		public string          PasswordHash { get; set; }
	}
}
