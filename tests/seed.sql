-- The tests' own rows (password of every user: secret)
INSERT INTO tbl_master_userGroup (grp_name) VALUES ('Back office'), ('No pages');
INSERT INTO tbl_trans_access SELECT 1, mnu_id FROM tbl_trans_menu;
INSERT INTO tbl_master_user (user_loginId, user_password, user_name, user_group, user_branchHierarchy, user_lastSegment, user_ExchangeSegmentID, user_LastCompany, user_LastFinYear)
SELECT login, encode(sha256('secret'::bytea), 'hex'), login, grp, '1,2', seg, '5', 'COR0001', '2026-2027'
FROM (VALUES ('comm', 1, '5'), ('dp', 1, 'IN300001'), ('clerk', 2, '5')) AS u(login, grp, seg);

INSERT INTO tbl_master_Exchange VALUES (1, 'NSDL'), (2, 'MCX');
INSERT INTO tbl_master_companyExchange VALUES (5, 'COR0001', 2, 'COMM', NULL), (7, 'COR0001', 1, 'DP', 'IN300001');
INSERT INTO tbl_master_branch VALUES (1, 'HO', 'Head Office'), (2, 'BR2', 'Branch Two'), (3, 'BR3', 'Other Branch');
INSERT INTO tbl_master_contact (cnt_internalId, cnt_contactType, cnt_firstName, cnt_lastName, cnt_UCC, cnt_shortName, cnt_branchId) VALUES
  ('CL001', 'CL', 'Ravi', 'Kumar', 'UCC1', NULL, 1), ('CL002', 'CL', 'Asha', 'Rao', 'UCC2', NULL, 2),
  ('CL003', 'CL', 'Outside', 'Client', 'UCC3', NULL, 3), ('EM001', 'EM', 'Meena', 'Shah', NULL, 'MS', 1);
INSERT INTO tbl_master_email (eml_cntId, eml_email) VALUES ('CL001', 'ravi@example.com'), ('COR0001', 'office@example.com');

INSERT INTO tbl_master_insurerName VALUES ('INS01', 'United General', 'Insurance-General'), ('INS02', 'Life Co', 'Insurance-Life');
INSERT INTO tbl_master_products VALUES ('P1', 'INFOSYS', 'INE009A01021', NULL), ('P2', 'TCS', 'INE467B01029', NULL), ('SCH1', 'Motor Secure', NULL, 'INS01');
INSERT INTO tbl_master_Bank (bnk_bankName, bnk_micrno) VALUES ('State Bank', '400002');
INSERT INTO tbl_trans_contactBankDetails (cbd_cntId, cbd_bankId, cbd_accountNumber) VALUES ('CL001', 1, 'ACC111');
INSERT INTO tbl_master_brokingCode (bc_insurerId, bc_code) VALUES ('INS01', 'BRK-77');
INSERT INTO Trans_GeneralInsurance (GeneralInsurance_FinYear, GeneralInsurance_TransactionDate, GeneralInsurance_TransactionNumber, GeneralInsurance_CompanyID,
  GeneralInsurance_BranchID, GeneralInsurance_ContactID, GeneralInsurance_PolicyNumber, GeneralInsurance_SumInsured, GeneralInsurance_GrossPremium,
  GeneralInsurance_PaymentMode, GeneralInsurance_PolicyStatus, GeneralInsurance_CreateDateTime) VALUES
  ('2026-2027', '2026-11-01', 'G11260000001', 'COR0001', '1', 'CL001', 'SHOWN', 1234567.5, 1500, 1, 1, '2026-11-01'),
  ('2026-2027', '2026-11-02', 'G11260000002', 'COR0001', '3', 'CL003', 'OTHER-BRANCH', 10, 10, 1, 1, '2026-11-02'),
  ('2026-2027', '2026-11-03', 'G11260000003', 'COR0002', '1', 'CL001', 'OTHER-COMPANY', 10, 10, 1, 1, '2026-11-03'),
  ('2025-2026', '2025-11-04', 'G11250000001', 'COR0001', '1', 'CL001', 'OTHER-YEAR', 10, 10, 1, 1, '2025-11-04');

-- Commodity trades: CL001 long 2 GOLD from 9 Dec, buys 1 GOLD and sells 1 SILVER on 10 Dec; CL002 sells 1 GOLD on 10 Dec
INSERT INTO Master_Commodity VALUES (1, 'GOLD', '2027-02-05', 100, 10, 5), (2, 'SILVER', '2027-03-05', 30, 1, 5);
INSERT INTO Trans_ComCustomerTrades (ComCustomerTrades_CustomerID, ComCustomerTrades_TradeDate, ComCustomerTrades_ProductSeriesID, ComCustomerTrades_BuySell,
  ComCustomerTrades_Lots, ComCustomerTrades_UnitPrice, ComCustomerTrades_UnitBrokerage, ComCustomerTrades_SegmentID, ComCustomerTrades_CompanyID) VALUES
  ('CL001', '2026-12-09', 1, 'B', 2, 60000, 10, 5, 'COR0001'), ('CL001', '2026-12-10', 1, 'B', 1, 60500, 10, 5, 'COR0001'),
  ('CL001', '2026-12-10', 2, 'S', 1, 70000, 5, 5, 'COR0001'), ('CL002', '2026-12-10', 1, 'S', 1, 60400, 10, 5, 'COR0001');
INSERT INTO Trans_ComSettlementPrice VALUES (1, '2026-12-09', 60200), (1, '2026-12-10', 60600), (2, '2026-12-10', 70100);
INSERT INTO Trans_ComClientCharges VALUES ('CL001', '2026-12-10', 5, 'COR0001', 5, 1, 3, 0.5, NULL, NULL, NULL);
INSERT INTO Trans_ComMarginSummary VALUES ('CL001', '2026-12-10', 5, 'COR0001', 50000, 1000, 0, 0, 0);
INSERT INTO Trans_ComCollateral VALUES ('CL001', '2026-12-01', 5, 'COR0001', 20000);
INSERT INTO Trans_AccountsLedger (accountsledger_TransactionDate, accountsledger_MainAccountID, accountsledger_SubAccountID, accountsledger_ExchangeSegmentID,
  accountsledger_CompanyID, accountsledger_AmountDr, accountsledger_AmountCr) VALUES
  ('2026-12-01', 'SYSTM00001', 'CL001', '5', 'COR0001', 0, 100000), ('2026-12-05', 'SYSTM00002', 'CL001', '5', 'COR0001', 0, 40000),
  ('2026-12-12', 'SYSTM00001', 'CL001', '5', 'COR0001', 0, 2500);

-- NSDL instructions: the 10th for the summary, the 11th for the new layout, the 12th for the old one
INSERT INTO Trans_nsdlOffline (NsdlOffline_DPID, NsdlOffline_TransactionType, NsdlOffline_TransactionDate, NsdlOffline_BenAccountNumber, NsdlOffline_ISIN,
  NsdlOffline_Quantity, NsdlOffline_CounterDPID, NsdlOffline_CounterBenAccount, NsdlOffline_OtherCMBPID)
SELECT 'IN300001', t, d, '1000000' || t, 'INE009A01021', q, 'IN300002', '20000001', CASE WHEN t = 1 THEN 'IN555555' END
FROM (VALUES (1, 100), (2, 50), (31, 7), (4, 3), (5, 20)) AS i(t, q), (VALUES (date '2026-12-10'), (date '2026-12-11'), (date '2026-12-12')) AS days(d);
-- the 13th: Market and the old layout's delivery out, Reversible and IR-Reversible
INSERT INTO Trans_nsdlOffline (NsdlOffline_DPID, NsdlOffline_TransactionType, NsdlOffline_TransactionDate, NsdlOffline_BenAccountNumber, NsdlOffline_ISIN, NsdlOffline_Quantity, NsdlOffline_OtherCMBPID)
SELECT 'IN300001', t, '2026-12-13', '1000000' || t, 'INE009A01021', q, CASE WHEN t = 1 THEN 'IN555555' END FROM (VALUES (1, 30), (10, 6), (11, 4)) AS i(t, q);
-- the 14th: Market and Demat
INSERT INTO Trans_nsdlOffline (NsdlOffline_DPID, NsdlOffline_TransactionType, NsdlOffline_TransactionDate, NsdlOffline_BenAccountNumber, NsdlOffline_ISIN, NsdlOffline_Quantity, NsdlOffline_OtherCMBPID)
SELECT 'IN300001', t, '2026-12-14', '1000000' || t, 'INE009A01021', q, CASE WHEN t = 1 THEN 'IN555555' END FROM (VALUES (1, 40), (12, 8)) AS i(t, q);
