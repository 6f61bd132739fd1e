-- The back office database: tables and the stored procedures the pages and App_Code call, as
-- PostgreSQL functions (reached through the SQL Server stand-in). Run once on a new database.
ALTER DATABASE backoffice SET datestyle = 'ISO, MDY';
SET datestyle = 'ISO, MDY';
DO $$ BEGIN
  IF NOT EXISTS (SELECT 1 FROM pg_type WHERE typname = 'datetime') THEN CREATE DOMAIN datetime AS timestamp(3); END IF;
END $$;

-- Users, their groups and the pages each group may open
CREATE TABLE tbl_master_userGroup (grp_id serial PRIMARY KEY, grp_name text NOT NULL);
CREATE TABLE tbl_master_user (
  user_id serial PRIMARY KEY,
  user_loginId text NOT NULL UNIQUE,
  user_password text NOT NULL,
  user_name text,
  user_group int NOT NULL REFERENCES tbl_master_userGroup,
  user_branchHierarchy text NOT NULL,      -- branch ids the user sees, as a list for IN (...)
  user_lastSegment text NOT NULL,          -- session usersegid: segment id, or the DP id for NSDL
  user_ExchangeSegmentID text,
  user_LastCompany text NOT NULL,
  user_LastFinYear text NOT NULL           -- e.g. 2026-2027
);
CREATE TABLE tbl_trans_menu (mnu_id serial PRIMARY KEY, mnu_menuName text NOT NULL, mnu_menuUrl text NOT NULL UNIQUE);
CREATE TABLE tbl_trans_access (acc_groupId int REFERENCES tbl_master_userGroup, acc_menuId int REFERENCES tbl_trans_menu, PRIMARY KEY (acc_groupId, acc_menuId));
INSERT INTO tbl_trans_menu (mnu_menuName, mnu_menuUrl) VALUES
  ('NSDL Block Pay-ins Import', 'management/Import/NSDLBlockPayins.aspx'),
  ('General Insurance Transactions', 'management/frm_TransInsuranceGI.aspx'),
  ('Obligation Statement', 'management/ObligationStatement.aspx'),
  ('NSDL DP Batch File', 'management/report_nsdl.aspx');

-- Global settings per segment (GS_DEBUGSTATE ...)
CREATE TABLE tbl_master_globalSettings (gs_segmentId text NOT NULL, gs_key text NOT NULL, gs_value int NOT NULL, PRIMARY KEY (gs_segmentId, gs_key));
CREATE FUNCTION GetGlobalSettingsValue(segment text, setting text) RETURNS int LANGUAGE sql STABLE AS $$
  SELECT coalesce((SELECT gs_value FROM tbl_master_globalSettings WHERE gs_segmentId = segment AND gs_key = setting), 0) $$;

-- Exchanges and the company's segments on them (exch_tmcode holds the DP id of a depository segment)
CREATE TABLE tbl_master_Exchange (exh_cntId int PRIMARY KEY, exh_shortName text NOT NULL);
CREATE TABLE tbl_master_companyExchange (
  exch_internalId int PRIMARY KEY, exch_compId text NOT NULL, exch_exchId int REFERENCES tbl_master_Exchange,
  exch_segmentId text NOT NULL, exch_tmcode text);

-- Contacts (clients CL, employees EM, referral agents RA, sub-brokers SB, franchisees FR) and their e-mail addresses
CREATE TABLE tbl_master_branch (branch_id int PRIMARY KEY, branch_code text NOT NULL, branch_description text NOT NULL);
CREATE TABLE tbl_master_contact (
  cnt_id serial PRIMARY KEY, cnt_internalId text NOT NULL UNIQUE, cnt_contactType text NOT NULL,
  cnt_firstName text, cnt_middleName text, cnt_lastName text, cnt_shortName text, cnt_UCC text,
  cnt_branchId int REFERENCES tbl_master_branch);
CREATE TABLE tbl_master_email (eml_id serial PRIMARY KEY, eml_cntId text NOT NULL, eml_email text NOT NULL);

-- Ledger: main accounts SYSTM00001 (client trading), SYSTM00002/SYSTM00003 (margin deposits); Cr - Dr is the balance
CREATE TABLE Trans_AccountsLedger (
  accountsledger_ID serial PRIMARY KEY, accountsledger_TransactionDate datetime NOT NULL,
  accountsledger_MainAccountID text NOT NULL, accountsledger_SubAccountID text NOT NULL,
  accountsledger_ExchangeSegmentID text NOT NULL, accountsledger_CompanyID text NOT NULL,
  accountsledger_AmountDr numeric(18,2) NOT NULL DEFAULT 0, accountsledger_AmountCr numeric(18,2) NOT NULL DEFAULT 0,
  accountsledger_Narration text);

-- Product master: securities by ISIN, insurance schemes by insurer
CREATE TABLE tbl_master_insurerName (insu_internalId text PRIMARY KEY, insu_nameOfCompany text NOT NULL, insu_type text NOT NULL);
CREATE TABLE tbl_master_products (
  prds_internalId text PRIMARY KEY, prds_description text NOT NULL, prds_isin text UNIQUE,
  prds_insurerId text REFERENCES tbl_master_insurerName);

-- NSDL block pay-ins: file lines "ClientID,ISIN,Quantity,SettlementNumber"
CREATE TABLE Trans_NSDLBlockPayins (
  BlockPayin_ID serial PRIMARY KEY, BlockPayin_ClientID text NOT NULL, BlockPayin_ISIN text NOT NULL,
  BlockPayin_Quantity numeric(18,3) NOT NULL, BlockPayin_SettlementNumber text, BlockPayin_SegmentID text NOT NULL,
  BlockPayin_ModifyUser text NOT NULL, BlockPayin_ModifyDateTime datetime NOT NULL DEFAULT localtimestamp);
CREATE FUNCTION Import_NSDLBlockPayins(Module text, FilePath text, ModifyUser text, SegmentID text) RETURNS SETOF refcursor LANGUAGE plpgsql AS $$
DECLARE
  message refcursor;
  missing refcursor;
  imported int;
BEGIN
  CREATE TEMP TABLE tmp_blockpayins ON COMMIT DROP AS
    SELECT trim(f[1]) AS client, upper(trim(f[2])) AS isin, trim(f[3])::numeric AS quantity, trim(f[4]) AS settlement
    FROM (SELECT string_to_array(line, ',') AS f FROM regexp_split_to_table(pg_read_file(FilePath), E'\r?\n') AS line WHERE trim(line) <> '') AS lines;
  INSERT INTO Trans_NSDLBlockPayins (BlockPayin_ClientID, BlockPayin_ISIN, BlockPayin_Quantity, BlockPayin_SettlementNumber, BlockPayin_SegmentID, BlockPayin_ModifyUser)
    SELECT client, isin, quantity, settlement, SegmentID, ModifyUser FROM tmp_blockpayins t
    WHERE EXISTS (SELECT 1 FROM tbl_master_products p WHERE p.prds_isin = t.isin);
  GET DIAGNOSTICS imported = ROW_COUNT;
  OPEN message FOR SELECT imported || ' block pay-in record(s) imported.' AS "Message";
  RETURN NEXT message;
  OPEN missing FOR SELECT client AS "ClientID", isin AS "ISIN", quantity AS "Quantity" FROM tmp_blockpayins t
    WHERE NOT EXISTS (SELECT 1 FROM tbl_master_products p WHERE p.prds_isin = t.isin);
  RETURN NEXT missing;
END $$;

-- NSDL DP instructions of a day, their batches and the export-file register.
-- Instruction types: 1 Market, 2 Off-Market, 31 Inter-Depository(Mkt.)(E), 32 Inter-Depository(Mkt.)(N),
-- 4 Inter-Depository(OffMkt.), 5 Inter-Settlement, 61 Delivery Out(R), 62 Delivery Out(IR), 7 CM pool to pool, 12 Demat
CREATE TABLE Trans_nsdlOffline (
  NsdlOffline_ID serial PRIMARY KEY, NsdlOffline_DPID text NOT NULL, NsdlOffline_TransactionType int NOT NULL,
  NsdlOffline_TransactionDate datetime NOT NULL, NsdlOffline_BenAccountNumber text NOT NULL, NsdlOffline_ISIN text NOT NULL,
  NsdlOffline_Quantity numeric(18,3) NOT NULL, NsdlOffline_CounterDPID text, NsdlOffline_CounterBenAccount text,
  NsdlOffline_OtherCMBPID text, NsdlOffline_BatchNumber text, NsdlOffline_BatchGenerateUser text,
  NsdlOffline_BatchGenerationDateTime datetime);
CREATE TABLE Trans_nsdlBatch (
  nsdlBatch_ID serial PRIMARY KEY, nsdlBatch_Number int NOT NULL, nsdlBatch_DPID text NOT NULL, nsdlBatch_Date datetime NOT NULL,
  nsdlBatch_CreateUser text, nsdlBatch_CreateDateTime datetime NOT NULL DEFAULT localtimestamp);
CREATE TABLE tbl_trans_exportFiles (
  ef_id serial PRIMARY KEY, ef_userId text, ef_segId text, ef_fileType text, ef_fileName text, ef_batchNumber text,
  ef_filePath text, ef_createDateTime datetime NOT NULL DEFAULT localtimestamp);

CREATE FUNCTION nsdl_type_name(t int) RETURNS text LANGUAGE sql IMMUTABLE AS $$
  SELECT CASE t WHEN 1 THEN 'Market' WHEN 2 THEN 'Off-Market' WHEN 31 THEN 'Inter-Depository(Mkt.)(E)'
    WHEN 32 THEN 'Inter-Depository(Mkt.)(N)' WHEN 4 THEN 'Inter-Depository(OffMkt.)' WHEN 5 THEN 'Inter-Settlement'
    WHEN 61 THEN 'Delivery Out(R)' WHEN 62 THEN 'Delivery Out(IR)' WHEN 7 THEN 'CM pool to pool' WHEN 12 THEN 'Demat' END $$;

CREATE FUNCTION show_batch_nsdl(batchdate text, DpID text)
RETURNS TABLE ("ExecutionDate" text, "InstructionType" text, "DpID" text, "Quantity" bigint) LANGUAGE sql STABLE AS $$
  SELECT to_char(batchdate::date, 'DD-MM-YYYY'), nsdl_type_name(NsdlOffline_TransactionType), DpID, sum(NsdlOffline_Quantity)::bigint
  FROM Trans_nsdlOffline
  WHERE NsdlOffline_DPID = DpID AND NsdlOffline_TransactionDate::date = batchdate::date AND NsdlOffline_BatchNumber IS NULL
  GROUP BY NsdlOffline_TransactionType ORDER BY NsdlOffline_TransactionType $$;

-- Gives the day's unbatched instructions of the DP the batch number, user and time.
CREATE FUNCTION nsdl_assign_batch(batch_num text, batch_user text, batchdate text, dpid text) RETURNS void LANGUAGE plpgsql AS $$
BEGIN
  UPDATE Trans_nsdlOffline SET NsdlOffline_BatchNumber = batch_num, NsdlOffline_BatchGenerateUser = batch_user,
    NsdlOffline_BatchGenerationDateTime = localtimestamp
  WHERE NsdlOffline_DPID = dpid AND NsdlOffline_TransactionDate::date = batchdate::date AND NsdlOffline_BatchNumber IS NULL;
  IF FOUND THEN
    INSERT INTO Trans_nsdlBatch (nsdlBatch_Number, nsdlBatch_DPID, nsdlBatch_Date, nsdlBatch_CreateUser) VALUES (batch_num::int, dpid, batchdate::date, batch_user);
  END IF;
END $$;

CREATE FUNCTION nsdl_batch_rows(batch_num text, batchdate text, dpid text) RETURNS SETOF Trans_nsdlOffline LANGUAGE sql STABLE AS $$
  SELECT * FROM Trans_nsdlOffline WHERE NsdlOffline_DPID = dpid AND NsdlOffline_TransactionDate::date = batchdate::date
    AND NsdlOffline_BatchNumber = batch_num ORDER BY NsdlOffline_ID $$;

-- A quantity as whole digits followed by three decimal digits.
CREATE FUNCTION nsdl_qty(q numeric, digits int) RETURNS text LANGUAGE sql IMMUTABLE AS $$ SELECT lpad((coalesce(q, 0) * 1000)::bigint::text, digits + 3, '0') $$;

CREATE FUNCTION nsdl_header(batch_num text, batch_user text, batchdate text, dpid text, line_digits int)
RETURNS TABLE (batch_number text, record_type text, line_number text, dp_id text, batch_date text, operator_id text, totalno_detailrecords text) LANGUAGE sql STABLE AS $$
  SELECT lpad(batch_num, 5, '0'), '01', repeat('0', line_digits), rpad(dpid, 8), to_char(batchdate::date, 'YYYYMMDD'), rpad(batch_user, 8),
    lpad(count(*)::text, line_digits, '0') FROM nsdl_batch_rows(batch_num, batchdate, dpid) $$;

CREATE FUNCTION nsdl_detail(batch_num text, batchdate text, dpid text, types int[], qty_digits int, line_digits int)
RETURNS TABLE (batch_number text, record_type text, line_number text, transaction_type text, ben_account text, counter_dp_id text,
  counter_account text, isin text, "Quantity" text, execution_date text, "othercmbpid" text, instruction_id text) LANGUAGE sql STABLE AS $$
  SELECT lpad(batch_num, 5, '0'), '02', repeat('0', line_digits), lpad(NsdlOffline_TransactionType::text, 3, '0'), rpad(NsdlOffline_BenAccountNumber, 8),
    rpad(coalesce(NsdlOffline_CounterDPID, ''), 8), rpad(coalesce(NsdlOffline_CounterBenAccount, ''), 8), rpad(NsdlOffline_ISIN, 12),
    nsdl_qty(NsdlOffline_Quantity, qty_digits), to_char(NsdlOffline_TransactionDate, 'YYYYMMDD'), rpad(coalesce(NsdlOffline_OtherCMBPID, ''), 8),
    lpad(NsdlOffline_ID::text, 10, '0')
  FROM nsdl_batch_rows(batch_num, batchdate, dpid) WHERE NsdlOffline_TransactionType = ANY (types) $$;

CREATE FUNCTION nsdl_trailer(batch_num text, batchdate text, dpid text, qty_digits int, line_digits int)
RETURNS TABLE (batch_number text, record_type text, line_number text, "DFPInstructionTotalQty" text, "DematInstructionTotalQty" text,
  "InterDepositoryDeliveryQty" text, "DeliveryOutInstructionTotalQty" text, "IrreversibleDeliveryOutTotalQty" text,
  "InterSettlementInstructionTotalQty" text, "CMpoolDeliveryQty" text, "GrandTotalQty" text) LANGUAGE sql STABLE AS $$
  SELECT lpad(batch_num, 5, '0'), '03', repeat('0', line_digits),
    nsdl_qty(sum(NsdlOffline_Quantity) FILTER (WHERE NsdlOffline_TransactionType IN (1, 2)), qty_digits),
    nsdl_qty(sum(NsdlOffline_Quantity) FILTER (WHERE NsdlOffline_TransactionType = 12), qty_digits),
    nsdl_qty(sum(NsdlOffline_Quantity) FILTER (WHERE NsdlOffline_TransactionType IN (31, 32, 4)), qty_digits),
    nsdl_qty(sum(NsdlOffline_Quantity) FILTER (WHERE NsdlOffline_TransactionType = 61), qty_digits),
    nsdl_qty(sum(NsdlOffline_Quantity) FILTER (WHERE NsdlOffline_TransactionType = 62), qty_digits),
    nsdl_qty(sum(NsdlOffline_Quantity) FILTER (WHERE NsdlOffline_TransactionType = 5), qty_digits),
    nsdl_qty(sum(NsdlOffline_Quantity) FILTER (WHERE NsdlOffline_TransactionType = 7), qty_digits),
    nsdl_qty(sum(NsdlOffline_Quantity), qty_digits)
  FROM nsdl_batch_rows(batch_num, batchdate, dpid) $$;

-- The batch file records, old DPM layout: header, Delivery Out(R), Delivery Out(IR), DFP (Market and Off-Market),
-- Inter-Settlement, Inter-Depository, Demat, trailer; quantities 12+3 digits, line numbers 5 digits.
CREATE FUNCTION sp_nsdl_export(batch_num text, operatorid text, batchdate text, dpid text) RETURNS SETOF refcursor LANGUAGE plpgsql AS $$
DECLARE c refcursor; types int[];
BEGIN
  PERFORM nsdl_assign_batch(batch_num, operatorid, batchdate, dpid);
  OPEN c FOR SELECT * FROM nsdl_header(batch_num, operatorid, batchdate, dpid, 5); RETURN NEXT c;
  FOREACH types SLICE 1 IN ARRAY ARRAY[[61, 61, 61], [62, 62, 62], [1, 2, 2], [5, 5, 5], [31, 32, 4], [12, 12, 12]] LOOP
    c := NULL; OPEN c FOR SELECT * FROM nsdl_detail(batch_num, batchdate, dpid, types, 12, 5); RETURN NEXT c;
  END LOOP;
  c := NULL; OPEN c FOR SELECT batch_number, record_type, line_number, "DFPInstructionTotalQty", "DematInstructionTotalQty", "InterDepositoryDeliveryQty",
    "DeliveryOutInstructionTotalQty", "IrreversibleDeliveryOutTotalQty", "InterSettlementInstructionTotalQty", "GrandTotalQty"
    FROM nsdl_trailer(batch_num, batchdate, dpid, 12, 5);
  RETURN NEXT c;
END $$;

-- The same in the new DPM layout: CM pool to pool before Demat, quantities 15+3 digits, line numbers 6 digits.
CREATE FUNCTION sp_nsdl_export_new(batch_num text, BatchGenerateUser text, batchdate text, dpid text) RETURNS SETOF refcursor LANGUAGE plpgsql AS $$
DECLARE c refcursor; types int[];
BEGIN
  PERFORM nsdl_assign_batch(batch_num, BatchGenerateUser, batchdate, dpid);
  OPEN c FOR SELECT * FROM nsdl_header(batch_num, BatchGenerateUser, batchdate, dpid, 6); RETURN NEXT c;
  FOREACH types SLICE 1 IN ARRAY ARRAY[[61, 61, 61], [62, 62, 62], [1, 2, 2], [5, 5, 5], [31, 32, 4], [7, 7, 7], [12, 12, 12]] LOOP
    c := NULL; OPEN c FOR SELECT * FROM nsdl_detail(batch_num, batchdate, dpid, types, 15, 6); RETURN NEXT c;
  END LOOP;
  c := NULL; OPEN c FOR SELECT * FROM nsdl_trailer(batch_num, batchdate, dpid, 15, 6); RETURN NEXT c;
END $$;

CREATE FUNCTION sp_Insert_ExportFiles(userid text, segid text, file_type text, file_name text, batch_number text, file_path text) RETURNS void LANGUAGE sql AS $$
  INSERT INTO tbl_trans_exportFiles (ef_userId, ef_segId, ef_fileType, ef_fileName, ef_batchNumber, ef_filePath)
  VALUES (userid, segid, file_type, file_name, batch_number, file_path) $$;

-- General insurance: banks, the applicants' bank accounts, the insurers' broking codes and the transactions
CREATE TABLE tbl_master_Bank (bnk_id serial PRIMARY KEY, bnk_bankName text NOT NULL, bnk_micrno text);
CREATE TABLE tbl_trans_contactBankDetails (
  cbd_id serial PRIMARY KEY, cbd_cntId text NOT NULL, cbd_bankId int NOT NULL REFERENCES tbl_master_Bank, cbd_accountNumber text NOT NULL);
CREATE TABLE tbl_master_brokingCode (bc_id serial PRIMARY KEY, bc_insurerId text NOT NULL REFERENCES tbl_master_insurerName, bc_code text NOT NULL);
CREATE TABLE Trans_GeneralInsurance (
  GeneralInsurance_ID serial PRIMARY KEY,
  GeneralInsurance_FinYear text NOT NULL,
  GeneralInsurance_TransactionDate datetime NOT NULL,
  GeneralInsurance_TransactionNumber text NOT NULL,
  GeneralInsurance_CompanyID text NOT NULL,
  GeneralInsurance_BranchID text NOT NULL,
  GeneralInsurance_ContactID text NOT NULL,
  GeneralInsurance_TransactionType text,
  GeneralInsurance_ApplicationNumber text,
  GeneralInsurance_PolicyNumber text,
  GeneralInsurance_BusinessClass text,
  GeneralInsurance_InsuranceCompany text,
  GeneralInsurance_BrokingCode text,
  GeneralInsurance_ProductID text,
  GeneralInsurance_SumInsured numeric(18,2) NOT NULL DEFAULT 0,
  GeneralInsurance_GrossPremium numeric(18,2) NOT NULL DEFAULT 0,
  GeneralInsurance_TaxAmount numeric(18,2) NOT NULL DEFAULT 0,
  GeneralInsurance_NetPremium numeric(18,2) NOT NULL DEFAULT 0,
  GeneralInsurance_PaymentMode int,            -- 1 Cheque, 2 Draft, 3 Credit Card, 4 ECS, 5 Direct Debit
  GeneralInsurance_ContactBankID text,
  GeneralInsurance_DraftIssuingBankID text,
  GeneralInsurance_InstrumentNumber text,
  GeneralInsurance_InstrumentDate datetime,
  GeneralInsurance_CreditCardNumber text,
  GeneralInsurance_CreditCardExpiry datetime,
  GeneralInsurance_PolicyStatus int,           -- 1 Business in Hand, 2 Login, 3 Issued, 4/5 Cancelled, 6 Cheque Bounced
  GeneralInsurance_CancelReason text,
  GeneralInsurance_LoginDate datetime,
  GeneralInsurance_IssueDate datetime,
  GeneralInsurance_ExpiryDate datetime,
  GeneralInsurance_CancelDate datetime,
  GeneralInsurance_PolicyRemarks text,
  GeneralInsurance_UserRemarks text,
  GeneralInsurance_DeliveryMode text,
  GeneralInsurance_DeliveryDate datetime,
  GeneralInsurance_DeliveryReference text,
  GeneralInsurance_TeleCaller text,
  GeneralInsurance_SalesRep text,
  GeneralInsurance_Associates text,
  GeneralInsurance_BrokerFranchise text,
  GeneralInsurance_DeliveredBy text,
  GeneralInsurance_CreateUser int,
  GeneralInsurance_CreateDateTime datetime,
  GeneralInsurance_ModifyUser int,
  GeneralInsurance_ModifyDateTime datetime);
