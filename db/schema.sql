-- The back-office links' sign-on settings, read by BackOfficeForNetNet.aspx through stp_GetSSOConfiguration.
CREATE TABLE IF NOT EXISTS SSOConfiguration (
    Link INT NOT NULL PRIMARY KEY,
    UID VARCHAR(50) NOT NULL,              -- name of the user id field
    SessionId VARCHAR(50) NOT NULL,        -- name of the session id field
    Param1 VARCHAR(200) NOT NULL,          -- "name=value"
    Param2 VARCHAR(200) NOT NULL,          -- "name=value"
    Encode INT NOT NULL,                   -- 2 Base64, 3 query-string cipher, 4 plain with OC token, 5 next char, 6 AES, other plain
    Method INT NOT NULL,                   -- 1 GET, other POST
    URLParametersIn VARCHAR(20) NOT NULL DEFAULT 'QueryString',  -- QueryString, DynamicURL or inline
    SSOLink VARCHAR(1000) NOT NULL,        -- URL-encoded back-office URL
    EncryptionKey VARCHAR(500) NULL        -- Encode 6: the link's AES key, encrypted with the primary key
);

DROP PROCEDURE IF EXISTS stp_GetSSOConfiguration;
DELIMITER //
CREATE PROCEDURE stp_GetSSOConfiguration(IN p_Link INT)
BEGIN
    SELECT UID, SessionId, Param1, Param2, Encode, Method, URLParametersIn, SSOLink, EncryptionKey
    FROM SSOConfiguration
    WHERE Link = p_Link;
END //
DELIMITER ;
