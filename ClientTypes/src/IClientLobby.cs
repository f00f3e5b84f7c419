/*
 * Declares the account-lifecycle calls of a client: register, login, restore, change password and
 * logout, plus the current State. Each call takes the prompt delegates it may need and an
 * OperationResultHandler, and returns an IResult of its own.
 */
namespace ClientTypes
{
	public interface IClientLobby
	{
		ClientStateEnum State {	get; }

		IResult Register(StartCheckApproveCodeHandler startCheckApproveCode, StartCheckPasswordHandler startCheckPassword, StartSetPasswordHandler startSetPassword, OperationResultHandler operationResult);
		IResult Login(StartCheckPasswordHandler startCheckPassword, StartSetPasswordHandler startSetPassword, OperationResultHandler operationResult);
		IResult Restore(StartCheckApproveCodeHandler startCheckApproveCode, StartSetPasswordHandler startSetPassword, OperationResultHandler operationResult);

		IResult ChangePassword(StartCheckPasswordHandler startCheckPassword, StartSetPasswordHandler startPassword, OperationResultHandler operationResult);
		IResult Logout(OperationResultHandler operationResult = null);
	}
}
