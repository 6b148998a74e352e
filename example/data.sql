-- The example's data (database fines): charts, and paid transactions whose infringements match
-- fines in stubs/fines.json, except IF/2026/000999, which the payment API does not know.
INSERT INTO graph (strGraphType, strGraphTitle, strGraphData, blnActive, strGraphDescription, strXColumn, strYColumn) VALUES
('pie', 'Payments by source', 'SELECT i.strInfringementSource AS source, SUM(i.strAmount) AS amount FROM infringement i JOIN transaction t ON t.TransactionID = i.refTrasactionID WHERE t.dtPaid BETWEEN ''{startDate}'' AND ''{endDate}'' GROUP BY i.strInfringementSource', 1, 'Amount paid per source', 'source', 'amount'),
('table', 'Payments', 'SELECT t.TransactionID, t.strRecieptNumber AS receipt, t.strAmount AS amount, t.strStatus AS status, t.dtPaid AS paid FROM transaction t WHERE t.dtPaid BETWEEN ''{startDate}'' AND ''{endDate}'' ORDER BY t.dtPaid', 1, 'Every payment in the period', NULL, NULL),
('bar', 'Payments per month', 'SELECT DATE_FORMAT(dtPaid, ''%Y-%m'') AS month, COUNT(*) AS payments FROM transaction WHERE dtPaid BETWEEN ''{startDate}'' AND ''{endDate}'' GROUP BY month ORDER BY month', 1, 'Number of payments per month', 'month', 'payments'),
('counter', 'Total payments', 'SELECT COUNT(*) FROM transaction WHERE dtPaid BETWEEN ''{startDate}'' AND ''{endDate}''', 1, 'Number of payments', NULL, NULL),
('counter', 'Infringements by status', 'SELECT COUNT(*), strStatus FROM infringement GROUP BY strStatus', 1, 'Infringements per settlement status', NULL, NULL),
('pie', 'Old chart', 'SELECT 1', 0, 'Inactive, so not shown', NULL, NULL);

INSERT INTO transaction (TransactionID, refPaymentProviderID, strAmount, strRecieptNumber, strStatus, intPaid, dtPaid) VALUES
(1, 'IVERI-0001', '1250.50', 'RCT-0001', 'Paid', 'PAID', '2026-10-05 09:15:00'),
(2, 'IVERI-0002', '750.00', 'RCT-0002', 'Paid', 'PAID', '2026-10-20 14:02:00'),
(3, 'IVERI-0003', '500.00', 'RCT-0003', 'Source Failed Payment', 'PAID', '2026-11-02 11:40:00'),
(4, 'IVERI-0004', '300.00', 'RCT-0004', 'Source Failed Payment', 'PAID', '2026-11-18 16:25:00'),
(5, 'IVERI-0005', '200.00', 'RCT-0005', 'Source Failed Payment', 'PAID', '2026-11-25 08:05:00');

INSERT INTO infringement (refTrasactionID, strInfringementNumber, strInfringementSource, strIssuingAuthority, strAmount, strStatus, intSettlementTries) VALUES
(1, 'IF/2026/000123', 'iForce', 'TMPD', '1250.50', 'Paid', 0),
(2, '0240210123456789', 'eNaTIS', 'JMPD', '750.00', 'Paid', 0),
(3, '0240210123456790', 'eNaTIS', 'JMPD', '500.00', 'Source Failed Payment', 1),
(4, 'IF/2026/000124', 'iForce', 'TMPD', '300.00', 'Source Failed Payment', 2),
(5, 'IF/2026/000999', 'iForce', 'TMPD', '200.00', 'Source Failed Payment', 3);
