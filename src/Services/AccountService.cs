/*
 * Handles account operations for the portal: saving, updating and looking up accounts, checking
 * login credentials, forgotten-password petitions, and one-time codes sent by text message. Most
 * methods share one shape. Argument checks run first and throw straight to the caller. Then a
 * single call on the persistence field runs inside a try/catch that logs the exception and adds
 * its message to the returned ServiceResponse instead of rethrowing. The twilio field is used only
 * by the two code-sending methods. InsertMFAPetition and SendSMSMessage break this pattern and let
 * failures escape.
 */
using CysaRio.Helpers.PortalLogic.Services;
using CysaRio.Helpers.Extensions;
using CysaRio.MyPolicy.Logic.Entities;
using CysaRio.MyPolicy.Logic.Persistence;
using CysaRio.MyPolicy.Logic.Services.Requests;
using CysaRio.MyPolicy.Logic.Services.Requests.Accounts;
using Microsoft.Extensions.Logging;

namespace CysaRio.MyPolicy.Logic.Services
{
    public class AccountService
    {
        private readonly ILogger<AccountService> logger;
        private AccountPersistence persistence;
        private TwilioPersistence twilio;

        public AccountService(AccountPersistence accountPersistence, ILogger<AccountService> logger, TwilioPersistence twilio)
        {
            this.persistence = accountPersistence;
            this.logger = logger;
            this.twilio = twilio;
        }

        /// <summary>
        /// Returns the same Account instance that was passed in, so the response shows whatever
        /// state that object holds after persistence.SaveAccount returns. The method is virtual, so
        /// a subclass can replace it.
        /// </summary>
        public virtual ServiceResponse<Account> SaveAccount(ServiceRequest<Account> request)
        {
            if (request == null) throw new ArgumentNullException(nameof(request));
            if (request.RequestData == null) throw new ArgumentNullException(nameof(request.RequestData));
            var response = new ServiceResponse<Account>();
            try
            {
                var account = request.RequestData;
                persistence.SaveAccount(account);
                response.ResponseData = account;
            }
            catch (Exception ex)
            {
                // On failure ResponseData stays unset and only the message is kept, so callers
                // must inspect the response's errors rather than catch an exception.
                logger.LogError(ex, ex.Message);
                response.AddError(ex.Message);
            }
            
            return response;
        }

        /// <summary>
        /// Looks up accounts matching the username and password together and returns the first
        /// match. A null username or password becomes an empty string, so the lookup still runs.
        /// When nothing matches, ResponseData stays unset and no error is added, so a failed login
        /// looks like a successful call with no account.
        /// </summary>
        public ServiceResponse<Account> Login(ServiceRequest<LoginData> request)
        {
            ArgumentNullException.ThrowIfNull(request, nameof(request));
            ArgumentNullException.ThrowIfNull(request.RequestData, nameof(request.RequestData));

            var response = new ServiceResponse<Account>();
            try
            {
                var email = request.RequestData.Username ?? string.Empty;
                var password = request.RequestData.Password ?? string.Empty;

                var dataResponse = persistence.GetLoginCredentials(email, password);
                // IsNullOrEmpty covers both a null and an empty result, so FirstOrDefault only
                // runs on a real sequence.
                if (!dataResponse.IsNullOrEmpty())
                {
                    response.ResponseData = dataResponse.FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, ex.Message);
                response.AddError(ex.Message);
            }
            return response;
        }

        /// <summary>
        /// Works like SaveAccount but calls UpdateAccount, and returns the caller's own instance as
        /// ResponseData.
        /// </summary>
        public virtual ServiceResponse<Account> UpdateAccount(ServiceRequest<Account> request)
        {
            ArgumentNullException.ThrowIfNull(request, nameof(request));
            ArgumentNullException.ThrowIfNull(request.RequestData, nameof(request.RequestData));
            var response = new ServiceResponse<Account>();
            try
            {
                var account = request.RequestData;
                persistence.UpdateAccount(account);
                response.ResponseData = account;
            }
            catch (Exception ex)
            {
                logger.LogError(ex, ex.Message);
                response.AddError(ex.Message);
            }
            return response;
        }
    
        /// <summary>
        /// The id has no range check, so 0 or a negative id goes to persistence as is. An empty
        /// result gives a null ResponseData with no error.
        /// </summary>
        public ServiceResponse<Account> GetAccount(ServiceRequest<int> request)
        {
            ArgumentNullException.ThrowIfNull(request, nameof(request));
            var response = new ServiceResponse<Account>();
            try
            {
                var dataResponse = persistence.SelectAccountByAccountId(request.RequestData);
                response.ResponseData = dataResponse.FirstOrDefault();
            }
            catch (Exception ex)
            {
                logger.LogError(ex, ex.Message);
                response.AddError(ex.Message);
            }
            return response;
        }

        /// <summary>
        /// A null, empty or whitespace-only email throws ArgumentException before any lookup. If
        /// several accounts share the email, only the first one returned is used.
        /// </summary>
        public ServiceResponse<Account> SelectAccountByEmail(ServiceRequest<string> request)
        {
            ArgumentNullException.ThrowIfNull(request, nameof(request));
            ArgumentException.ThrowIfNullOrWhiteSpace(request.RequestData, nameof(request.RequestData));
            

            var response = new ServiceResponse<Account>();
            try
            {
                var email = request.RequestData;
                var accounts = persistence.SelectAccountByEmail(email);
                if(!accounts.IsNullOrEmpty())
                {
                    response.ResponseData = accounts.FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, ex.Message);
                response.AddError(ex.Message);
            }
            return response;
        }

        /// <summary>
        /// Stores a forgotten-password petition for the email and remote address and returns the
        /// Guid produced by persistence. That Guid is the key that
        /// SelectForgotPasswordByForgottenId and DeleteForgottenPasswordPetition accept.
        /// </summary>
        public ServiceResponse<Guid> SaveForgotPassword(ServiceRequest<ForgotPasswordRequestData> request)
        {
            ArgumentNullException.ThrowIfNull(request, nameof(request));
            // Because of the ?. operator, a null RequestData reaches ThrowIfNullOrWhiteSpace as
            // null and throws ArgumentNullException named Email, not a NullReferenceException.
            ArgumentException.ThrowIfNullOrWhiteSpace(request.RequestData?.Email, nameof(request.RequestData.Email));
            ArgumentException.ThrowIfNullOrWhiteSpace(request.RequestData?.RemoteAddress, nameof(request.RequestData.RemoteAddress));
            
            var response = new ServiceResponse<Guid>();
            try
            {
                var email = request.RequestData.Email;
                var remoteAddress = request.RequestData.RemoteAddress;
                response.ResponseData = persistence.InsertForgotPasswordPetition(email, remoteAddress);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, ex.Message);
                response.AddError(ex.Message);
            }

            return response;
        }

        public void UpdateForgotPassword()
        {

        }

        /// <summary>
        /// Guid.Empty is treated as a missing key and rejected before persistence is called. If
        /// persistence finds nothing and returns null, ResponseData stays null and no error is
        /// added.
        /// </summary>
        public ServiceResponse<ForgotPasswordPetition?> SelectForgotPasswordByForgottenId(ServiceRequest<Guid> request)
        {
            ArgumentNullException.ThrowIfNull(request, nameof(request));
            if(request.RequestData == Guid.Empty)
            {
                throw new ArgumentNullException(nameof(request.RequestData));
            }
            var response = new ServiceResponse<ForgotPasswordPetition?>();
            try
            {
                var dataResponse = persistence.SelectForgotPasswordByForgottenId(request.RequestData);
                if (dataResponse != null)
                {
                    response.ResponseData = dataResponse;
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, ex.Message);
                response.AddError(ex.Message);
            }
            return response;
        }

        /// <summary>
        /// Sends the access code to the account's phone number without storing it. There is no
        /// try/catch, so any exception from SendTxtMessage reaches the caller. The ten-minute
        /// validity appears only in the message text and is not enforced here.
        /// </summary>
        public void SendSMSMessage(ServiceRequest<MFARequestData> request)
        {
            ArgumentNullException.ThrowIfNull(request, nameof(request));
            ArgumentNullException.ThrowIfNull(request.RequestData, nameof(request.RequestData));
            var message = $"Your One Time passcode for the Example Coverage customer portal is: {request.RequestData.mfaRequest.AccessCode}. This code will only be good for 10 minutes.";
            twilio.SendTxtMessage(request.RequestData.AccountPhoneNumber, message);
        }

        /// <summary>
        /// Stores the MFA request first and then texts its code, with shorter wording than
        /// SendSMSMessage. If the insert throws, no text is sent. If the send throws, the stored
        /// request stays in place and the error is returned in the response.
        /// </summary>
        public ServiceResponse InsertMFARequest(ServiceRequest<MFARequestData> request)
        {
            ArgumentNullException.ThrowIfNull(request, nameof(request));
            ArgumentNullException.ThrowIfNull(request.RequestData, nameof(request.RequestData));
            ArgumentNullException.ThrowIfNull(request.RequestData.mfaRequest, nameof(request.RequestData.mfaRequest));
            // With no name passed, the exception's parameter name comes from the caller argument
            // expression, so it names the AccountPhoneNumber expression.
            ArgumentException.ThrowIfNullOrWhiteSpace(request.RequestData.AccountPhoneNumber);
            var response = new ServiceResponse();
            try
            {
                var data = request.RequestData;
                var mfaRequest = data.mfaRequest;
                var phoneNumber = data.AccountPhoneNumber;
                persistence.InsertMFARequest(mfaRequest);
                twilio.SendTxtMessage(phoneNumber, $"MyPolicy Authentication Code: {mfaRequest.AccessCode}");
            }
            catch (Exception ex)
            {
                logger.LogError(ex, ex.Message);
                response.AddError(ex.Message);
            }
            return response;
        }

        public void InsertMFAPetition(ServiceRequest<MFAPetition> request)
        {
            
            ArgumentNullException.ThrowIfNull(request, nameof(request));
            ArgumentNullException.ThrowIfNull(request.RequestData, nameof(request.RequestData));

            // Failures are logged and passed on to the caller.
            try
            {
                persistence.insertMFAPetition(request.RequestData);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, ex.Message);
                // A bare throw keeps the original stack trace for the caller.
                throw;
            }
        }

        /// <summary>
        /// Passes the petition to persistence and returns whatever it gives back, which may be
        /// null. How a code is judged to match is decided in persistence.VerifyCode.
        /// </summary>
        public ServiceResponse<MFAPetition?> VerifyCode(ServiceRequest<MFAPetition> request)
        {
            ArgumentNullException.ThrowIfNull(request, nameof(request));
            ArgumentNullException.ThrowIfNull(request.RequestData, nameof(request.RequestData));

            var response = new ServiceResponse<MFAPetition?>();
            try
            {
                response.ResponseData = persistence.VerifyCode(request.RequestData);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, ex.Message);
                response.AddError(ex.Message);
            }
            return response;
        }

        /// <summary>
        /// AccountId and Password are passed through unchecked, so a zero id or a blank password
        /// reaches persistence.
        /// </summary>
        public ServiceResponse ChangePassword(ServiceRequest<ChangePasswordData> request)
        {
            ArgumentNullException.ThrowIfNull(request, nameof(request));
            ArgumentNullException.ThrowIfNull(request.RequestData, nameof(request.RequestData));
            var response = new ServiceResponse();

            try
            {
                persistence.ChangePassword(request.RequestData.AccountId, request.RequestData.Password);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, ex.Message);
                response.AddError(ex.Message);
            }
            return response;
        }

        /// <summary>
        /// Unlike SelectForgotPasswordByForgottenId, Guid.Empty is not rejected here and goes to
        /// persistence.
        /// </summary>
        public ServiceResponse DeleteForgottenPasswordPetition(ServiceRequest<Guid> request)
        {
            ArgumentNullException.ThrowIfNull(request, nameof(request));

            var response = new ServiceResponse();

            try
            {
                persistence.DeleteForgottenPasswordPetition(request.RequestData);
            }
            catch (Exception ex)
            {
                // Exceptions that IsServiceException identifies are not logged, but their message
                // is still returned. All other exceptions are both logged and returned.
                if(!ex.IsServiceException())
                {
                    logger.LogError(ex, ex.Message);
                }
                response.AddError(ex.Message);
            }

            return response;
        }

    }
}
