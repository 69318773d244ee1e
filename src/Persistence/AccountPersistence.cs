/*
 * Moves account, password-reset and multi-factor records between entity objects and a SQL
 * provider. Each lookup gets a DataTable from the provider and turns its rows into entities
 * through the matching Build method. Each insert or update passes entity fields to the provider as
 * separate arguments and copies any returned key back onto the entity. Build methods accept
 * partial rows, so one builder serves queries that return different column sets. No method here
 * reads or writes the cache itself.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection.Metadata;
using CysaRio.Helpers.Data;
using CysaRio.Helpers.PortalLogic.Persistence;
using CysaRio.MyPolicy.Logic.Providers;
using CysaRio.MyPolicy.Logic.Entities;

namespace CysaRio.MyPolicy.Logic.Persistence;

public class AccountPersistence : AbstractPersistence
{
    /// <summary>
    /// Protected so subclasses can reach the provider, but every method here calls through the
    /// virtual Layer property, so overriding Layer redirects all of them.
    /// </summary>
    protected SqlAccountProvider _layer;
    public AccountPersistence(SqlAccountProvider layer, ICacheProvider cache)
        : base(cache)
    {
        _layer = layer;
    }

    public virtual SqlAccountProvider Layer => _layer;

    /// <summary>
    /// Cache region name the base class asks for; it is the class name as a string, so renaming the
    /// class changes the region.
    /// </summary>
    protected override String CacheRegion => nameof(AccountPersistence);

    /// <summary>
    /// A column is copied only when IsNullOrMissing reports it present and non-null; otherwise the
    /// property keeps whatever default Account gives it. A row holding just AccountId 7 and Email
    /// yields an Account with only those two set. Password is never read from the row, so built
    /// accounts carry none. Field&lt;T&gt; throws InvalidCastException when a column's stored type
    /// differs from T.
    /// </summary>
    public virtual Account BuildAccount(DataRow row)
    {
        Account item = new Account();
        if (!row.IsNullOrMissing("AccountId"))
        {
            item.AccountId = row.Field<Int32>("AccountId");
        }
        if (!row.IsNullOrMissing("Email"))
        {
            item.Email = row.Field<String>("Email");
        }
        if (!row.IsNullOrMissing("Username"))
        {
            item.Username = row.Field<String>("Username");
        }
        if (!row.IsNullOrMissing("PhoneNumber"))
        {
            item.PhoneNumber = row.Field<String>("PhoneNumber");
        }
        if (!row.IsNullOrMissing("PolicyNumber"))
        {
            item.PolicyNumber = row.Field<String>("PolicyNumber");
        }
        if (!row.IsNullOrMissing("UserActive"))
        {
            item.UserActive = row.Field<Boolean>("UserActive");
        }
        if (!row.IsNullOrMissing("BirthDate"))
        {
            item.BirthDate = row.Field<DateTime>("BirthDate");
        }
        if (!row.IsNullOrMissing("DriversLicenceNumber"))
        {
            item.DriversLicenceNumber = row.Field<String>("DriversLicenceNumber");
        }
        if (!row.IsNullOrMissing("DisplayName"))
        {
            item.DisplayName = row.Field<String>("DisplayName");
        }
        if (!row.IsNullOrMissing("ZipCode"))
        {
            item.ZipCode = row.Field<String>("ZipCode");
        }
        if (!row.IsNullOrMissing("MFAEnable"))
        {
            item.MFAEnable = row.Field<Boolean>("MFAEnable");
        }
        if (!row.IsNullOrMissing("IPAddress"))
        {
            item.IPAddress = row.Field<String>("IPAddress");
        }
        if (!row.IsNullOrMissing("CustomerGuid"))
        {
            item.CustomerGuid = row.Field<String>("CustomerGuid");
        }
        if (!row.IsNullOrMissing("LanguagePreference"))
        {
            item.LanguagePreference = row.Field<String>("LanguagePreference");
        }
        if (!row.IsNullOrMissing("ReceiveTextNotifications"))
        {
            item.ReceiveTextNotifications = row.Field<Boolean>("ReceiveTextNotifications");
        }
        if (!row.IsNullOrMissing("ReceiveEmailNotifications"))
        {
            item.ReceiveEmailNotifications = row.Field<Boolean>("ReceiveEmailNotifications");
        }
        return item;
    }

    /// <summary>
    /// Same guarded pattern; ForgottenId must be stored as a Guid and DateAdded as a
    /// DateTimeOffset, or Field&lt;T&gt; throws.
    /// </summary>
    public virtual ForgotPasswordPetition BuildForgotPassword(DataRow row)
    {
        ForgotPasswordPetition item = new ForgotPasswordPetition();
        if (!row.IsNullOrMissing("ForgottenId"))
        {
            item.ForgottenId = row.Field<Guid>("ForgottenId");
        }
        if (!row.IsNullOrMissing("Email"))
        {
            item.Email = row.Field<String>("Email");
        }
        if (!row.IsNullOrMissing("IsReset"))
        {
            item.IsReset = row.Field<Boolean>("IsReset");
        }
        if (!row.IsNullOrMissing("DateAdded"))
        {
            item.DateAdded = row.Field<DateTimeOffset>("DateAdded");
        }
        if (!row.IsNullOrMissing("RemoteAddress"))
        {
            item.RemoteAddress = row.Field<String>("RemoteAddress");
        }
        return item;
    }

    /// <summary>
    /// AccessCode is held as an int, so a code with leading zeros such as 012345 comes back as
    /// 12345.
    /// </summary>
    public virtual MFARequest BuildMFARequest(DataRow row)
    {
        MFARequest item = new MFARequest();
        if (!row.IsNullOrMissing("RequestId"))
        {
            item.RequestId = row.Field<int>("RequestId");
        }
        if (!row.IsNullOrMissing("DateAdded"))
        {
            item.DateAdded = row.Field<DateTimeOffset>("DateAdded");
        }
        if (!row.IsNullOrMissing("AccessCode"))
        {
            item.AccessCode = row.Field<int>("AccessCode");
        }
        if (!row.IsNullOrMissing("Email"))
        {
            item.Email = row.Field<String>("Email");
        }
        if (!row.IsNullOrMissing("Password"))
        {
            item.Password = row.Field<String>("Password");
        }
        return item;
    }
    public virtual MFALogs BuildMFALogs(DataRow row)
    {
        MFALogs item = new MFALogs();
        if (!row.IsNullOrMissing("LogId"))
        {
            item.LogId = row.Field<int>("LogId");
        }
        if (!row.IsNullOrMissing("PolicyNumber"))
        {
            item.PolicyNumber = row.Field<string>("PolicyNumber");
        }
        if (!row.IsNullOrMissing("CustomerName"))
        {
            item.CustomerName = row.Field<string>("CustomerName");
        }
        if (!row.IsNullOrMissing("LogDescription"))
        {
            item.LogDescription = row.Field<String>("LogDescription");
        }
        if (!row.IsNullOrMissing("DateAdded"))
        {
            item.DateAdded = row.Field<DateTimeOffset>("DateAdded");
        }
        if (!row.IsNullOrMissing("IPAddress"))
        {
            item.IPAddress = row.Field<String>("IPAddress");
        }
        return item;
    }

    /// <summary>
    /// VerifyCode uses this builder and relies on DateAdded to judge the code's age.
    /// </summary>
    public virtual MFAPetition BuildMFAPetition(DataRow row)
    {
        MFAPetition item = new MFAPetition();
        if (!row.IsNullOrMissing("UserId"))
        {
            item.UserId = row.Field<int>("UserId");
        }
        if (!row.IsNullOrMissing("Code"))
        {
            item.Code = row.Field<String>("Code");
        }
        if (!row.IsNullOrMissing("DateAdded"))
        {
            item.DateAdded = row.Field<DateTimeOffset>("DateAdded");
        }
        return item;
    }

    public virtual void InsertAccount(Account account)
    {
        // The returned id is written onto the entity before the check. On a 0 result the account
        // keeps AccountId 0, so a later SaveAccount would try to insert it again.
        account.AccountId = Layer.InsertAccount(account.Email, account.Username, account.Password, account.IPAddress);
        if (account.AccountId == 0)
        {
            throw new Exception(nameof(Account));
        }
    }

    public virtual void UpdateAccount(Account account)
    {
        // Sends the editable fields, Password included, in one call; IPAddress and CustomerGuid
        // are not passed on update.
        Layer.UpdateAccount(account.AccountId, account.Email, account.Username, account.Password, account.PhoneNumber, account.BirthDate, account.DriversLicenceNumber, account.ZipCode, account.UserActive, account.PolicyNumber, account.DisplayName, account.MFAEnable, account.LanguagePreference, account.ReceiveEmailNotifications, account.ReceiveTextNotifications);
    }

    /// <summary>
    /// AccountId 0 marks a new account: 0 inserts and fills in the new id, while any other value
    /// updates the row with that id.
    /// </summary>
    public virtual void SaveAccount(Account account)
    {
        if (account.AccountId == 0)
        {
            InsertAccount(account);
            return;
        }
        UpdateAccount(account);
    }

    /// <summary>
    /// Returns null rather than an empty list when the table is null or empty per IsNullOrEmpty, so
    /// callers must null-check; the other list lookups follow the same rule.
    /// </summary>
    public virtual List<Account> SelectAccountByCustomerGuid(String CustomerGuid)
    {
        DataTable rows = Layer.SelectAccountByCustomerGuid(CustomerGuid);
        if (rows.IsNullOrEmpty())
            return null;
        return rows.AsEnumerable().Select(X => BuildAccount(X)).ToList();
    }

    public virtual List<Account> SelectAccountByAccountId(Int32 AccountId)
    {
        DataTable rows = Layer.SelectAccountByAccountId(AccountId);
        if (rows.IsNullOrEmpty())
            return null;
        return rows.AsEnumerable().Select(X => BuildAccount(X)).ToList();
    }

    /// <summary>
    /// Email and password go to the provider exactly as given, and any matching rows come back as
    /// accounts.
    /// </summary>
    public virtual List<Account> GetLoginCredentials(String Email, String Password)
    {
        DataTable rows = Layer.GetLoginCredentials(Email, Password);
        if (rows.IsNullOrEmpty())
            return null;
        return rows.AsEnumerable().Select(X => BuildAccount(X)).ToList();
    }

    public virtual List<Account> SelectAccountByEmail(String Email)
    {
        DataTable rows = Layer.SelectAccountByEmail(Email);
        if (rows.IsNullOrEmpty())
            return null;
        return rows.AsEnumerable().Select(X => BuildAccount(X)).ToList();
    }

    public virtual Guid InsertForgotPasswordPetition(String email, String remoteAddress)
    {
        // The petition always starts with IsReset false. The returned Guid is the key later used
        // by SelectForgotPasswordByForgottenId and DeleteForgottenPasswordPetition.
        return Layer.InsertForgotPassword(email, false, remoteAddress);
    }

    public virtual ForgotPasswordPetition SelectForgotPasswordByForgottenId(Guid ForgottenId)
    {
        DataTable rows = Layer.SelectForgotPasswordByForgottenId(ForgottenId);
        if (rows.IsNullOrEmpty())
            return null;
        // Only the first row is built; any further rows for the same id are ignored.
        return BuildForgotPassword(rows.Rows[0]);
    }

    public virtual void InsertMFARequest(MFARequest mfaRequest)
    {
        // The provider's new id is copied back so the caller can later find the request with
        // SelectMFARequestByRequestId.
        mfaRequest.RequestId = Layer.InsertMFARequest(mfaRequest.AccessCode, mfaRequest.Email, mfaRequest.Password);
    }

    public virtual List<MFARequest> SelectMFARequestByRequestId(int RequestId)
    {
        DataTable rows = Layer.SelectMFARequestByRequestId(RequestId);
        if (rows.IsNullOrEmpty())
            return null;
        return rows.AsEnumerable().Select(X => BuildMFARequest(X)).ToList();
    }

    public virtual List<MFARequest> SelectMFARequestByAccessCode(int AccessCode)
    {
        DataTable rows = Layer.SelectMFARequestByAccessCode(AccessCode);
        if (rows.IsNullOrEmpty())
            return null;
        return rows.AsEnumerable().Select(X => BuildMFARequest(X)).ToList();
    }

    public virtual void InsertMFALog(MFALogs mfaLogs)
    {
        mfaLogs.LogId = Layer.InsertMFALog(mfaLogs.PolicyNumber, mfaLogs.CustomerName, mfaLogs.LogDescription, mfaLogs.IPAddress);
    }

    public virtual List<MFALogs> SelectMFALogByLogId(int LogId)
    {
        DataTable rows = Layer.SelectMFALogByLogId(LogId);
        if (rows.IsNullOrEmpty())
            return null;
        return rows.AsEnumerable().Select(X => BuildMFALogs(X)).ToList();
    }

    public void ChangePassword(int accountId, string password)
    {
        Layer.ChangeCustomerPassword(accountId, password);
    }

    public void DeleteForgottenPasswordPetition(Guid forgottenKey)
    {
        Layer.DeleteForgotPasswordPetition(forgottenKey);
    }

    public void insertMFAPetition(MFAPetition mfaPetition)
    {
        Layer.InsertMFAPetition(mfaPetition.UserId, mfaPetition.Code);
    }

    public MFAPetition VerifyCode(MFAPetition mfaPetition)
    {
        DataTable dataTable = Layer.VerifyCode(mfaPetition.UserId, mfaPetition.Code);
        if (dataTable.IsNullOrEmpty())
            return null;

        MFAPetition item = BuildMFAPetition(dataTable.Rows[0]);
        // Codes older than ten minutes count as expired. If it is now 12:11 UTC, the cutoff is
        // 12:01, so a row added at 12:00 returns null and one added at 12:05 passes.
        // DateTime.UtcNow converts to a DateTimeOffset with zero offset, so the comparison is on
        // the UTC instant, whatever offset DateAdded carries.
        if (item.DateAdded < DateTime.UtcNow.AddMinutes(-10))
            return null;


        return item;
    }
}
