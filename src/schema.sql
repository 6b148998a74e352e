-- MariaDB schema: the tables and columns that GraphService, PaymentService and Logger use.

-- Column order matters: GraphService reads the stored query as column index 3 of SELECT *.
CREATE TABLE graph (
    GraphID INT AUTO_INCREMENT PRIMARY KEY,
    strGraphType VARCHAR(50) NOT NULL,
    strGraphTitle VARCHAR(255) NOT NULL,
    strGraphData TEXT NOT NULL,
    blnActive TINYINT(1) NOT NULL DEFAULT 1,
    strGraphDescription VARCHAR(255),
    strXColumn VARCHAR(100),
    strYColumn VARCHAR(100)
);

CREATE TABLE transaction (
    TransactionID INT AUTO_INCREMENT PRIMARY KEY,
    refPaymentProviderID VARCHAR(100),
    strAmount VARCHAR(20) NOT NULL,
    strRecieptNumber VARCHAR(100),
    strStatus VARCHAR(100),
    intPaid VARCHAR(20),
    dtPaid DATETIME,
    dtLastEdit DATETIME
);

CREATE TABLE infringement (
    InfringementID INT AUTO_INCREMENT PRIMARY KEY,
    refTrasactionID INT NOT NULL,
    strInfringementNumber VARCHAR(100) NOT NULL,
    strInfringementSource VARCHAR(20) NOT NULL,
    strIssuingAuthority VARCHAR(100),
    strAmount VARCHAR(20) NOT NULL,
    strStatus VARCHAR(100),
    strSourceResponse TEXT,
    intSettlementTries INT NOT NULL DEFAULT 0,
    FOREIGN KEY (refTrasactionID) REFERENCES transaction (TransactionID)
);

CREATE TABLE log (
    LogID INT AUTO_INCREMENT PRIMARY KEY,
    strAction VARCHAR(100),
    strMessage TEXT,
    strReference VARCHAR(100),
    strUser VARCHAR(100),
    dtLogged DATETIME DEFAULT CURRENT_TIMESTAMP
);
