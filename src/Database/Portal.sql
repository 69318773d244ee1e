-- The Portal database on PostgreSQL, which stands in for SQL Server (see README.md). Each stored
-- procedure that the providers call is a function here, taking its parameters in the order in
-- which the provider adds them.
CREATE SCHEMA portal;

CREATE TABLE portal.Account (
    AccountId serial PRIMARY KEY,
    Email text,
    Username text,
    Password text,
    PhoneNumber text,
    BirthDate date,
    DriversLicenceNumber text,
    ZipCode text,
    UserActive boolean NOT NULL DEFAULT false,
    PolicyNumber text,
    DisplayName text,
    MFAEnable boolean NOT NULL DEFAULT false,
    IPAddress text,
    CustomerGuid text NOT NULL DEFAULT gen_random_uuid()::text,
    LanguagePreference text,
    ReceiveEmailNotifications boolean NOT NULL DEFAULT false,
    ReceiveTextNotifications boolean NOT NULL DEFAULT false
);

-- The account columns that the selects return: all but the password.
CREATE VIEW portal.AccountView AS
    SELECT AccountId, Email, Username, PhoneNumber, BirthDate, DriversLicenceNumber, ZipCode, UserActive,
        PolicyNumber, DisplayName, MFAEnable, IPAddress, CustomerGuid, LanguagePreference,
        ReceiveEmailNotifications, ReceiveTextNotifications
    FROM portal.Account;

CREATE TABLE portal.ForgottenPassword (
    ForgottenId uuid PRIMARY KEY DEFAULT gen_random_uuid(),
    Email text,
    IsReset boolean NOT NULL DEFAULT false,
    DateAdded timestamptz NOT NULL DEFAULT now(),
    RemoteAddress text
);

CREATE TABLE portal.MFARequest (
    RequestId serial PRIMARY KEY,
    DateAdded timestamptz NOT NULL DEFAULT now(),
    AccessCode integer,
    Email text,
    Password text
);

CREATE TABLE portal.MFAPetition (
    UserId integer,
    Code text,
    DateAdded timestamptz NOT NULL DEFAULT now()
);

CREATE TABLE portal.MFALog (
    LogId serial PRIMARY KEY,
    PolicyNumber text,
    CustomerName text,
    LogDescription text,
    DateAdded timestamptz NOT NULL DEFAULT now(),
    IPAddress text
);

CREATE TABLE portal.PaymentLog (
    PaymentLogId serial PRIMARY KEY,
    DateAdded timestamptz NOT NULL DEFAULT now(),
    QuoteId integer,
    PolicyNumber text,
    PaymentMethodId integer,
    Amount numeric,
    RemoteAddress text,
    DateProcessed timestamptz NOT NULL DEFAULT now(),
    Token text,
    Note text,
    ReoccuringToken text,
    ReoccuringMethodId integer,
    Success boolean,
    Source text,
    Login text,
    AccountNumber text,
    -- Filled by the vendor's side.
    ThirdPartyCallID integer
);

CREATE TABLE portal.ReceiptBlob (
    BlobId serial PRIMARY KEY,
    PaymentLogId integer,
    DateAdded timestamptz NOT NULL DEFAULT now(),
    LastModified timestamptz NOT NULL DEFAULT now(),
    IsDeleted boolean NOT NULL DEFAULT false,
    ReceiptData bytea
);

CREATE FUNCTION portal.InsertAccount(Email text, Username text, Password text, IPAddress text) RETURNS integer
LANGUAGE sql AS $$
    INSERT INTO portal.Account (Email, Username, Password, IPAddress) VALUES ($1, $2, $3, $4) RETURNING AccountId;
$$;

-- The account selects return no password, so a null one keeps the stored password.
CREATE FUNCTION portal.UpdateAccount(AccountId integer, Email text, Username text, Password text, PhoneNumber text,
    BirthDate timestamp, DriversLicenceNumber text, ZipCode text, UserActive boolean, PolicyNumber text,
    DisplayName text, MFAEnable boolean, LanguagePreference text, ReceiveEmailNotifications boolean,
    ReceiveTextNotifications boolean) RETURNS void
LANGUAGE sql AS $$
    UPDATE portal.Account SET Email = $2, Username = $3, Password = COALESCE($4, Password), PhoneNumber = $5,
        BirthDate = $6, DriversLicenceNumber = $7, ZipCode = $8, UserActive = $9, PolicyNumber = $10,
        DisplayName = $11, MFAEnable = $12, LanguagePreference = $13, ReceiveEmailNotifications = $14,
        ReceiveTextNotifications = $15
    WHERE AccountId = $1;
$$;

CREATE FUNCTION portal.SelectAccountByAccountId(AccountId integer) RETURNS SETOF portal.AccountView
LANGUAGE sql AS $$ SELECT * FROM portal.AccountView WHERE AccountId = $1; $$;

CREATE FUNCTION portal.SelectAccountByCustomerGuid(CustomerGuid text) RETURNS SETOF portal.AccountView
LANGUAGE sql AS $$ SELECT * FROM portal.AccountView WHERE CustomerGuid = $1; $$;

CREATE FUNCTION portal.SelectAccountByEmail(Email text) RETURNS SETOF portal.AccountView
LANGUAGE sql AS $$ SELECT * FROM portal.AccountView WHERE Email = $1; $$;

CREATE FUNCTION portal.GetLoginCredentials(Email text, Password text) RETURNS SETOF portal.AccountView
LANGUAGE sql AS $$
    SELECT * FROM portal.AccountView
    WHERE AccountId IN (SELECT AccountId FROM portal.Account WHERE Email = $1 AND Password = $2);
$$;

CREATE FUNCTION portal.ChangeCustomerPassword(AccountId integer, Password text) RETURNS void
LANGUAGE sql AS $$ UPDATE portal.Account SET Password = $2 WHERE AccountId = $1; $$;

CREATE FUNCTION portal.InsertForgottenPassword(Email text, IsReset boolean, RemoteAddress text) RETURNS uuid
LANGUAGE sql AS $$
    INSERT INTO portal.ForgottenPassword (Email, IsReset, RemoteAddress) VALUES ($1, $2, $3) RETURNING ForgottenId;
$$;

CREATE FUNCTION portal.SelectForgottenPasswordByForgottenId(ForgottenId uuid) RETURNS SETOF portal.ForgottenPassword
LANGUAGE sql AS $$ SELECT * FROM portal.ForgottenPassword WHERE ForgottenId = $1; $$;

CREATE FUNCTION portal.InsertMFARequest(AccessCode integer, Email text, Password text) RETURNS integer
LANGUAGE sql AS $$
    INSERT INTO portal.MFARequest (AccessCode, Email, Password) VALUES ($1, $2, $3) RETURNING RequestId;
$$;

CREATE FUNCTION portal.SelectMFARequestByRequestId(RequestId integer) RETURNS SETOF portal.MFARequest
LANGUAGE sql AS $$ SELECT * FROM portal.MFARequest WHERE RequestId = $1; $$;

CREATE FUNCTION portal.SelectMFARequestByAccessCode(AccessCode integer) RETURNS SETOF portal.MFARequest
LANGUAGE sql AS $$ SELECT * FROM portal.MFARequest WHERE AccessCode = $1; $$;

CREATE FUNCTION portal.InsertMFAPetition(UserId integer, Code text) RETURNS void
LANGUAGE sql AS $$ INSERT INTO portal.MFAPetition (UserId, Code) VALUES ($1, $2); $$;

-- The matching petitions, newest first.
CREATE FUNCTION portal.VerifyCode(UserId integer, Code text) RETURNS SETOF portal.MFAPetition
LANGUAGE sql AS $$ SELECT * FROM portal.MFAPetition WHERE UserId = $1 AND Code = $2 ORDER BY DateAdded DESC; $$;

CREATE FUNCTION portal.InsertMFALog(PolicyNumber text, CustomerName text, LogDescription text, IPAddress text) RETURNS integer
LANGUAGE sql AS $$
    INSERT INTO portal.MFALog (PolicyNumber, CustomerName, LogDescription, IPAddress) VALUES ($1, $2, $3, $4) RETURNING LogId;
$$;

CREATE FUNCTION portal.SelectMFALogByLogId(LogId integer) RETURNS SETOF portal.MFALog
LANGUAGE sql AS $$ SELECT * FROM portal.MFALog WHERE LogId = $1; $$;

CREATE FUNCTION portal.InsertPaymentLog(QuoteId integer, PolicyNumber text, PaymentMethodId integer, Amount numeric,
    RemoteAddress text, DateProcessed timestamptz, Token text, Note text, ReoccuringToken text,
    ReoccuringMethodId integer, Success boolean, Source text, Login text, AccountNumber text) RETURNS integer
LANGUAGE sql AS $$
    INSERT INTO portal.PaymentLog (QuoteId, PolicyNumber, PaymentMethodId, Amount, RemoteAddress, DateProcessed, Token,
        Note, ReoccuringToken, ReoccuringMethodId, Success, Source, Login, AccountNumber)
    VALUES ($1, $2, $3, $4, $5, coalesce($6, now()), $7, $8, $9, $10, $11, $12, $13, $14)
    RETURNING PaymentLogId;
$$;

CREATE FUNCTION portal.SelectPaymentLog(PaymentLogId integer) RETURNS SETOF portal.PaymentLog
LANGUAGE sql AS $$ SELECT * FROM portal.PaymentLog WHERE PaymentLogId = $1; $$;

CREATE FUNCTION portal.SelectPaymentLogByThirdPartyCallID(ThirdPartyCallID integer) RETURNS SETOF portal.PaymentLog
LANGUAGE sql AS $$ SELECT * FROM portal.PaymentLog WHERE ThirdPartyCallID = $1; $$;

CREATE FUNCTION portal.InsertReceiptBlob(PaymentLogId integer, ReceiptData bytea) RETURNS integer
LANGUAGE sql AS $$
    INSERT INTO portal.ReceiptBlob (PaymentLogId, ReceiptData) VALUES ($1, $2) RETURNING BlobId;
$$;

CREATE FUNCTION portal.SelectReceiptByPaymentLogId(PaymentLogId integer) RETURNS SETOF portal.ReceiptBlob
LANGUAGE sql AS $$ SELECT * FROM portal.ReceiptBlob WHERE PaymentLogId = $1 ORDER BY BlobId; $$;
