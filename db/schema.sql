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
-- 4 Inter-Depository(OffMkt.), 5 Inter-Settlement, 61 Delivery Out(R), 62 Delivery Out(IR), 7 CM pool to pool, 12 Demat;
-- the old DPM layout's delivery out: 10 Reversible, 11 IR-Reversible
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
    WHEN 61 THEN 'Delivery Out(R)' WHEN 62 THEN 'Delivery Out(IR)' WHEN 7 THEN 'CM pool to pool' WHEN 12 THEN 'Demat'
    WHEN 10 THEN 'Reversible' WHEN 11 THEN 'IR-Reversible' END $$;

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

CREATE FUNCTION nsdl_trailer(batch_num text, batchdate text, dpid text, qty_digits int, line_digits int, delivery_out int[])
RETURNS TABLE (batch_number text, record_type text, line_number text, "DFPInstructionTotalQty" text, "DematInstructionTotalQty" text,
  "InterDepositoryDeliveryQty" text, "DeliveryOutInstructionTotalQty" text, "IrreversibleDeliveryOutTotalQty" text,
  "InterSettlementInstructionTotalQty" text, "CMpoolDeliveryQty" text, "GrandTotalQty" text) LANGUAGE sql STABLE AS $$
  SELECT lpad(batch_num, 5, '0'), '03', repeat('0', line_digits),
    nsdl_qty(sum(NsdlOffline_Quantity) FILTER (WHERE NsdlOffline_TransactionType IN (1, 2)), qty_digits),
    nsdl_qty(sum(NsdlOffline_Quantity) FILTER (WHERE NsdlOffline_TransactionType = 12), qty_digits),
    nsdl_qty(sum(NsdlOffline_Quantity) FILTER (WHERE NsdlOffline_TransactionType IN (31, 32, 4)), qty_digits),
    nsdl_qty(sum(NsdlOffline_Quantity) FILTER (WHERE NsdlOffline_TransactionType = delivery_out[1]), qty_digits),
    nsdl_qty(sum(NsdlOffline_Quantity) FILTER (WHERE NsdlOffline_TransactionType = delivery_out[2]), qty_digits),
    nsdl_qty(sum(NsdlOffline_Quantity) FILTER (WHERE NsdlOffline_TransactionType = 5), qty_digits),
    nsdl_qty(sum(NsdlOffline_Quantity) FILTER (WHERE NsdlOffline_TransactionType = 7), qty_digits),
    nsdl_qty(sum(NsdlOffline_Quantity), qty_digits)
  FROM nsdl_batch_rows(batch_num, batchdate, dpid) $$;

-- The batch file records: header, Delivery Out(R) and (IR) (old layout: Reversible and IR-Reversible), DFP (Market and Off-Market), Inter-Settlement,
-- Inter-Depository, [new layout: CM pool to pool,] Demat, trailer. The old DPM layout has quantities of 12+3 digits and
-- line numbers of 5 digits, the new one 15+3 and 6, and a CM pool total in its trailer.
CREATE FUNCTION nsdl_export(batch_num text, batch_user text, batchdate text, dpid text, new_layout boolean) RETURNS SETOF refcursor LANGUAGE plpgsql AS $$
DECLARE
  c refcursor;
  types int[];
  qty_digits int := CASE WHEN new_layout THEN 15 ELSE 12 END;
  line_digits int := CASE WHEN new_layout THEN 6 ELSE 5 END;
BEGIN
  PERFORM nsdl_assign_batch(batch_num, batch_user, batchdate, dpid);
  OPEN c FOR SELECT * FROM nsdl_header(batch_num, batch_user, batchdate, dpid, line_digits); RETURN NEXT c;
  FOREACH types SLICE 1 IN ARRAY CASE WHEN new_layout
      THEN ARRAY[[61, 61, 61], [62, 62, 62], [1, 2, 2], [5, 5, 5], [31, 32, 4], [7, 7, 7], [12, 12, 12]]
      ELSE ARRAY[[10, 10, 10], [11, 11, 11], [1, 2, 2], [5, 5, 5], [31, 32, 4], [12, 12, 12]] END LOOP
    c := NULL; OPEN c FOR SELECT * FROM nsdl_detail(batch_num, batchdate, dpid, types, qty_digits, line_digits); RETURN NEXT c;
  END LOOP;
  c := NULL;
  IF new_layout THEN
    OPEN c FOR SELECT * FROM nsdl_trailer(batch_num, batchdate, dpid, qty_digits, line_digits, ARRAY[61, 62]);
  ELSE
    OPEN c FOR SELECT batch_number, record_type, line_number, "DFPInstructionTotalQty", "DematInstructionTotalQty", "InterDepositoryDeliveryQty",
      "DeliveryOutInstructionTotalQty", "IrreversibleDeliveryOutTotalQty", "InterSettlementInstructionTotalQty", "GrandTotalQty"
      FROM nsdl_trailer(batch_num, batchdate, dpid, qty_digits, line_digits, ARRAY[10, 11]);
  END IF;
  RETURN NEXT c;
END $$;

CREATE FUNCTION sp_nsdl_export(batch_num text, operatorid text, batchdate text, dpid text) RETURNS SETOF refcursor LANGUAGE sql AS $$
  SELECT * FROM nsdl_export(batch_num, operatorid, batchdate, dpid, false) $$;

CREATE FUNCTION sp_nsdl_export_new(batch_num text, BatchGenerateUser text, batchdate text, dpid text) RETURNS SETOF refcursor LANGUAGE sql AS $$
  SELECT * FROM nsdl_export(batch_num, BatchGenerateUser, batchdate, dpid, true) $$;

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

-- Commodity derivatives: series, clients' trades, settlement prices, charges, margins and collateral.
-- Quantity in price units = lots * lot size / price per; amounts are quantity * rate.
CREATE TABLE Master_Commodity (
  Commodity_ID serial PRIMARY KEY, Commodity_Symbol text NOT NULL, Commodity_ExpiryDate date NOT NULL,
  Commodity_LotSize numeric(18,4) NOT NULL, Commodity_PricePer numeric(18,4) NOT NULL DEFAULT 1, Commodity_SegmentID int NOT NULL);
CREATE TABLE Trans_ComCustomerTrades (
  ComCustomerTrades_ID serial PRIMARY KEY, ComCustomerTrades_CustomerID text NOT NULL, ComCustomerTrades_TradeDate date NOT NULL,
  ComCustomerTrades_ProductSeriesID int NOT NULL REFERENCES Master_Commodity, ComCustomerTrades_BuySell char(1) NOT NULL CHECK (ComCustomerTrades_BuySell IN ('B', 'S')),
  ComCustomerTrades_Lots numeric(18,0) NOT NULL, ComCustomerTrades_UnitPrice numeric(18,4) NOT NULL,
  ComCustomerTrades_UnitBrokerage numeric(18,4) NOT NULL DEFAULT 0, ComCustomerTrades_SegmentID int NOT NULL, ComCustomerTrades_CompanyID text NOT NULL);
CREATE TABLE Trans_ComSettlementPrice (
  SettlementPrice_ProductSeriesID int NOT NULL REFERENCES Master_Commodity, SettlementPrice_Date date NOT NULL,
  SettlementPrice_Price numeric(18,4) NOT NULL, PRIMARY KEY (SettlementPrice_ProductSeriesID, SettlementPrice_Date));
CREATE TABLE Trans_ComClientCharges (
  Charges_CustomerID text NOT NULL, Charges_Date date NOT NULL, Charges_SegmentID int NOT NULL, Charges_CompanyID text NOT NULL,
  Charges_ServiceTaxOnBrokerage numeric(18,4) NOT NULL DEFAULT 0, Charges_SebiFee numeric(18,4) NOT NULL DEFAULT 0,
  Charges_TransactionCharges numeric(18,4) NOT NULL DEFAULT 0, Charges_ServiceTaxOnTranCharges numeric(18,4) NOT NULL DEFAULT 0,
  Charges_OtherChargesName text, Charges_OtherCharges numeric(18,4), Charges_ServiceTaxOnOtherCharges numeric(18,4));
CREATE TABLE Trans_ComMarginSummary (
  ComMarginSummary_CustomerID text NOT NULL, ComMarginSummary_Date date NOT NULL, ComMarginSummary_SegmentID int NOT NULL,
  ComMarginSummary_CompanyID text NOT NULL, ComMarginSummary_InitialMargin numeric(18,2) NOT NULL DEFAULT 0,
  ComMarginSummary_AdditionalMargin numeric(18,2) NOT NULL DEFAULT 0, ComMarginSummary_TenderMargin numeric(18,2) NOT NULL DEFAULT 0,
  ComMarginSummary_DeliveryMargin numeric(18,2) NOT NULL DEFAULT 0, ComMarginSummary_SpreadMargin numeric(18,2) NOT NULL DEFAULT 0);
CREATE TABLE Trans_ComCollateral (
  Collateral_CustomerID text NOT NULL, Collateral_Date date NOT NULL, Collateral_SegmentID int NOT NULL,
  Collateral_CompanyID text NOT NULL, Collateral_Value numeric(18,2) NOT NULL);

CREATE FUNCTION obligation_to(fromdate text, todate text) RETURNS date LANGUAGE sql IMMUTABLE AS $$
  SELECT CASE WHEN todate = 'NA' THEN fromdate::timestamp::date ELSE todate::timestamp::date END $$;

CREATE FUNCTION settlement_price(series int, upto date) RETURNS numeric LANGUAGE sql STABLE AS $$
  SELECT SettlementPrice_Price FROM Trans_ComSettlementPrice WHERE SettlementPrice_ProductSeriesID = series AND SettlementPrice_Date <= upto
  ORDER BY SettlementPrice_Date DESC LIMIT 1 $$;

-- Per series of the client: position brought forward before f (at the previous settlement price), the trades of
-- f..t and the position carried forward at t (at t's settlement price, or the final one after expiry).
CREATE FUNCTION obligation_series(client text, seg int, company text, f date, t date)
RETURNS TABLE (series_id int, symbol text, expiry date, lot_size numeric, price_per numeric, bf_lots numeric, bf_price numeric,
  cf_lots numeric, cf_price numeric) LANGUAGE sql STABLE AS $$
  SELECT c.Commodity_ID, c.Commodity_Symbol, c.Commodity_ExpiryDate, c.Commodity_LotSize, c.Commodity_PricePer,
    sum(CASE WHEN tr.ComCustomerTrades_TradeDate < f THEN (CASE tr.ComCustomerTrades_BuySell WHEN 'B' THEN 1 ELSE -1 END) * tr.ComCustomerTrades_Lots ELSE 0 END),
    settlement_price(c.Commodity_ID, f - 1),
    sum((CASE tr.ComCustomerTrades_BuySell WHEN 'B' THEN 1 ELSE -1 END) * tr.ComCustomerTrades_Lots),
    settlement_price(c.Commodity_ID, t)
  FROM Trans_ComCustomerTrades tr JOIN Master_Commodity c ON c.Commodity_ID = tr.ComCustomerTrades_ProductSeriesID
  WHERE tr.ComCustomerTrades_CustomerID = client AND tr.ComCustomerTrades_SegmentID = seg AND tr.ComCustomerTrades_CompanyID = company
    AND tr.ComCustomerTrades_TradeDate <= t AND c.Commodity_ExpiryDate >= f
  GROUP BY c.Commodity_ID
  HAVING sum(CASE WHEN tr.ComCustomerTrades_TradeDate < f THEN (CASE tr.ComCustomerTrades_BuySell WHEN 'B' THEN 1 ELSE -1 END) * tr.ComCustomerTrades_Lots ELSE 0 END) <> 0
    OR count(*) FILTER (WHERE tr.ComCustomerTrades_TradeDate >= f) > 0
  ORDER BY c.Commodity_Symbol, c.Commodity_ExpiryDate $$;

CREATE FUNCTION obligation_trades(client text, seg int, company text, f date, t date)
RETURNS TABLE (series_id int, trade_id int, trade_date date, buy_lots numeric, buy_units numeric, sell_lots numeric, sell_units numeric,
  unit_price numeric, unit_brokerage numeric, net_rate numeric, amount_dr numeric, amount_cr numeric) LANGUAGE sql STABLE AS $$
  SELECT tr.ComCustomerTrades_ProductSeriesID, tr.ComCustomerTrades_ID, tr.ComCustomerTrades_TradeDate,
    CASE WHEN b THEN tr.ComCustomerTrades_Lots END, CASE WHEN b THEN units END,
    CASE WHEN NOT b THEN tr.ComCustomerTrades_Lots END, CASE WHEN NOT b THEN units END,
    tr.ComCustomerTrades_UnitPrice, tr.ComCustomerTrades_UnitBrokerage, rate,
    CASE WHEN b THEN -(units * rate) END, CASE WHEN NOT b THEN units * rate END
  FROM Trans_ComCustomerTrades tr JOIN Master_Commodity c ON c.Commodity_ID = tr.ComCustomerTrades_ProductSeriesID,
    LATERAL (SELECT tr.ComCustomerTrades_BuySell = 'B' AS b, tr.ComCustomerTrades_Lots * c.Commodity_LotSize / c.Commodity_PricePer AS units) AS k,
    LATERAL (SELECT tr.ComCustomerTrades_UnitPrice + CASE WHEN b THEN 1 ELSE -1 END * tr.ComCustomerTrades_UnitBrokerage AS rate) AS r
  WHERE tr.ComCustomerTrades_CustomerID = client AND tr.ComCustomerTrades_SegmentID = seg AND tr.ComCustomerTrades_CompanyID = company
    AND tr.ComCustomerTrades_TradeDate BETWEEN f AND t
  ORDER BY tr.ComCustomerTrades_TradeDate, tr.ComCustomerTrades_ID $$;

CREATE FUNCTION Report_RateDateFetch(Segment text, Companyid text)
RETURNS TABLE ("Symbol" text, "Expiry" text, "Rate Date" text, "Settlement Price" numeric) LANGUAGE sql STABLE AS $$
  SELECT c.Commodity_Symbol, to_char(c.Commodity_ExpiryDate, 'DD-Mon-YYYY'), to_char(p.SettlementPrice_Date, 'DD-Mon-YYYY'), p.SettlementPrice_Price
  FROM Master_Commodity c JOIN Trans_ComSettlementPrice p ON p.SettlementPrice_ProductSeriesID = c.Commodity_ID
  WHERE c.Commodity_SegmentID::text = Segment
    AND p.SettlementPrice_Date = (SELECT max(SettlementPrice_Date) FROM Trans_ComSettlementPrice WHERE SettlementPrice_ProductSeriesID = c.Commodity_ID)
  ORDER BY c.Commodity_Symbol, c.Commodity_ExpiryDate $$;

-- Clients of the user's branches with trades in the period ('NA' = all clients, todate 'NA' = one date).
CREATE FUNCTION Sp_CommClientSelect(fromdate text, todate text, segment int, Companyid text, BranchId text, ExchangeSegmentID text, ClientsID text)
RETURNS TABLE ("Name" text, "ComCustomerTrades_CustomerID" text) LANGUAGE sql STABLE AS $$
  SELECT DISTINCT ON (c.cnt_internalId) trim(coalesce(c.cnt_firstName, '') || ' ' || coalesce(c.cnt_lastName, '')) || ' [' || coalesce(c.cnt_UCC, '') || ']', c.cnt_internalId
  FROM Trans_ComCustomerTrades tr JOIN tbl_master_contact c ON c.cnt_internalId = tr.ComCustomerTrades_CustomerID
  WHERE tr.ComCustomerTrades_SegmentID = segment AND tr.ComCustomerTrades_CompanyID = Companyid
    AND tr.ComCustomerTrades_TradeDate BETWEEN fromdate::timestamp::date AND obligation_to(fromdate, todate)
    AND c.cnt_branchId = ANY (string_to_array(translate(BranchId, ''' ', ''), ',')::int[])
    AND (ClientsID = 'NA' OR c.cnt_internalId = ClientsID)
  ORDER BY c.cnt_internalId $$;

-- The client's obligation: 0 series, 1 brought-forward positions, 2 trades, 3 carried-forward positions,
-- 4 service tax on brokerage and SEBI fee, 5 transaction charges, 6 margin summary with collateral, 7 other charges.
CREATE FUNCTION Sp_ObligationStatement(segment int, Companyid text, MasterSegment text, ClientsID text, fromdate text, todate text)
RETURNS SETOF refcursor LANGUAGE plpgsql AS $$
DECLARE
  c refcursor;
  f date := fromdate::timestamp::date;
  t date := obligation_to(fromdate, todate);
BEGIN
  CREATE TEMP TABLE tmp_series ON COMMIT DROP AS SELECT * FROM obligation_series(ClientsID, segment, Companyid, f, t);
  OPEN c FOR SELECT series_id AS "tabProductSeriesID", symbol AS "tabSymbol", to_char(expiry, 'DD-Mon-YYYY') AS "Commodity_ExpiryDate",
    lot_size::numeric(18,2) AS "LotsSize", price_per::numeric(18,2) AS "Priceper" FROM tmp_series;
  RETURN NEXT c;
  c := NULL; OPEN c FOR SELECT series_id AS "tabProductSeriesID",
    CASE WHEN bf_lots > 0 THEN bf_lots END::numeric(28,6) AS "BFDAYBUY", CASE WHEN bf_lots > 0 THEN bf_lots * lot_size / price_per END::numeric(28,2) AS "BFBUYVALUE",
    CASE WHEN bf_lots < 0 THEN -bf_lots END::numeric(28,6) AS "BFDAYSELL", CASE WHEN bf_lots < 0 THEN -bf_lots * lot_size / price_per END::numeric(28,2) AS "BFSELLVALUE",
    bf_price::numeric(28,4) AS "BFSettlementPrice", bf_price::numeric(28,4) AS "BFNETRATE",
    CASE WHEN bf_lots > 0 THEN -(bf_lots * lot_size / price_per * bf_price) ELSE 0 END::numeric(28,6) AS "BFAMOUNTDR",
    CASE WHEN bf_lots < 0 THEN -bf_lots * lot_size / price_per * bf_price ELSE 0 END::numeric(28,6) AS "BFAMOUNTCR"
    FROM tmp_series WHERE bf_lots <> 0;
  RETURN NEXT c;
  c := NULL; OPEN c FOR SELECT series_id AS "tabProductSeriesID", to_char(trade_date, 'DD-MM-YYYY') AS "ComCustomerTrades_TradeDate",
    trade_id AS "ComCustomerTrades_ID", buy_lots::numeric(18,0) AS "BUYLOTS", buy_units::numeric(28,2) AS "BUYQUANTITY",
    sell_lots::numeric(18,0) AS "SELLLOTS", sell_units::numeric(28,2) AS "SELLQUANTITY", unit_price AS "ComCustomerTrades_UnitPrice",
    unit_brokerage AS "ComCustomerTrades_UnitBrokerage", net_rate AS "ComCustomerTrades_NetRatePerUnit",
    amount_dr::numeric(28,6) AS "AMOUNTDR", amount_cr::numeric(28,6) AS "AMOUNTCR"
    FROM obligation_trades(ClientsID, segment, Companyid, f, t);
  RETURN NEXT c;
  c := NULL; OPEN c FOR SELECT series_id AS "tabProductSeriesID",
    CASE WHEN cf_lots > 0 THEN cf_lots END::numeric(28,6) AS "CFDAYBUY", CASE WHEN cf_lots > 0 THEN cf_lots * lot_size / price_per END::numeric(28,2) AS "CFBUYVALUE",
    CASE WHEN cf_lots < 0 THEN -cf_lots END::numeric(28,6) AS "CFDAYSELL", CASE WHEN cf_lots < 0 THEN -cf_lots * lot_size / price_per END::numeric(28,2) AS "CFSELLVALUE",
    cf_price::numeric(28,4) AS "CFSettlementPrice", cf_price::numeric(28,4) AS "CFNETRATE",
    CASE WHEN cf_lots > 0 THEN -(cf_lots * lot_size / price_per * cf_price) ELSE 0 END::numeric(28,6) AS "CFAMOUNTDR",
    CASE WHEN cf_lots < 0 THEN -cf_lots * lot_size / price_per * cf_price ELSE 0 END::numeric(28,6) AS "CFAMOUNTCR"
    FROM tmp_series;
  RETURN NEXT c;
  c := NULL; OPEN c FOR SELECT sum(Charges_ServiceTaxOnBrokerage) AS "Servicetaxonbrkg", sum(Charges_SebiFee) AS "SebiFee" FROM obligation_charges(ClientsID, segment, Companyid, f, t);
  RETURN NEXT c;
  c := NULL; OPEN c FOR SELECT sum(Charges_TransactionCharges) AS "Temp_TranCharge", sum(Charges_ServiceTaxOnTranCharges) AS "charges" FROM obligation_charges(ClientsID, segment, Companyid, f, t);
  RETURN NEXT c;
  c := NULL; OPEN c FOR SELECT * FROM obligation_margin(ClientsID, segment, Companyid, t);
  RETURN NEXT c;
  c := NULL; OPEN c FOR SELECT min(Charges_OtherChargesName) AS "Temp_OtherchargesName", sum(Charges_OtherCharges) AS "Temp_OtherchargesResult",
    sum(Charges_ServiceTaxOnOtherCharges) AS "othercharges" FROM obligation_charges(ClientsID, segment, Companyid, f, t)
    WHERE Charges_OtherCharges IS NOT NULL HAVING count(*) > 0;
  RETURN NEXT c;
END $$;

CREATE FUNCTION obligation_charges(client text, seg int, company text, f date, t date) RETURNS SETOF Trans_ComClientCharges LANGUAGE sql STABLE AS $$
  SELECT * FROM Trans_ComClientCharges WHERE Charges_CustomerID = client AND Charges_SegmentID = seg AND Charges_CompanyID = company AND Charges_Date BETWEEN f AND t $$;

-- The client's margins on the last margin date up to t, with the collateral held then.
CREATE FUNCTION obligation_margin(client text, seg int, company text, t date)
RETURNS TABLE ("ComMarginSummary_InitialMargin" numeric, "ComMarginSummary_AdditionalMargin" numeric, "ComMarginSummary_TenderMargin" numeric,
  "ComMarginSummary_DeliveryMargin" numeric, "ComMarginSummary_SpreadMargin" numeric, "ComMarginSummary_TotalMargin" numeric, "coleteral" numeric)
LANGUAGE sql STABLE AS $$
  SELECT m.ComMarginSummary_InitialMargin, m.ComMarginSummary_AdditionalMargin, m.ComMarginSummary_TenderMargin, m.ComMarginSummary_DeliveryMargin,
    m.ComMarginSummary_SpreadMargin, m.ComMarginSummary_InitialMargin + m.ComMarginSummary_AdditionalMargin + m.ComMarginSummary_TenderMargin
      + m.ComMarginSummary_DeliveryMargin + m.ComMarginSummary_SpreadMargin,
    coalesce((SELECT sum(Collateral_Value) FROM Trans_ComCollateral WHERE Collateral_CustomerID = client AND Collateral_SegmentID = seg
      AND Collateral_CompanyID = company AND Collateral_Date <= t), 0)::numeric(18,2)
  FROM Trans_ComMarginSummary m
  WHERE m.ComMarginSummary_CustomerID = client AND m.ComMarginSummary_SegmentID = seg AND m.ComMarginSummary_CompanyID = company AND m.ComMarginSummary_Date <= t
  ORDER BY m.ComMarginSummary_Date DESC LIMIT 1 $$;

-- A figure as the print code reads it: its zero text when there is none.
CREATE FUNCTION obligation_text(v numeric, zero text) RETURNS text LANGUAGE sql IMMUTABLE AS $$
  SELECT CASE WHEN coalesce(v, 0) = 0 THEN zero ELSE v::text END $$;

-- The print data: one row per client (of the quoted list ClientsID) and series, with the client's charges,
-- MTM total and margins on each row; the page fills the balance columns.
CREATE FUNCTION Sp_ObligationStatement_CRYSTAL(fromdate text, todate text, segment int, Companyid text, MasterSegment text, ClientsID text)
RETURNS TABLE ("tabcustomerID" text, "ClientName" text, "tabSymbol" text, "Commodity_ExpiryDate" text, "LotsSize" text, "Priceper" text,
  "BFDAYBUY" text, "BFBUYVALUE" text, "BFDAYSELL" text, "BFSELLVALUE" text, "BFSettlementPrice" text, "BFNETRATE" text, "BFAMOUNTDR" text, "BFAMOUNTCR" text,
  "BUYLOTS" text, "BUYQUANTITY" text, "SELLLOTS" text, "SELLQUANTITY" text, "ComCustomerTrades_UnitPrice" text, "ComCustomerTrades_UnitBrokerage" text,
  "ComCustomerTrades_NetRatePerUnit" text, "AMOUNTDR" text, "AMOUNTCR" text,
  "CFDAYBUY" text, "CFBUYVALUE" text, "CFDAYSELL" text, "CFSELLVALUE" text, "CFSettlementPrice" text, "CFNETRATE" text, "CFAMOUNTDR" text, "CFAMOUNTCR" text,
  "mtm" text, "mtmtotal" text, "Servicetaxonbrkg" text, "SEBIFEE" text, "trancharge" text, "STaxOnTrnCharges" text, "Temp_OtherchargesName" text,
  "Temp_OtherchargesResult" text, "othercharges" text, "TotalCharges" text, "InitialMargin" text, "AdditionalMargin" text, "TenderMargin" text,
  "DeliveryMargin" text, "SpreadMargin" text, "TotalMargin" text, "coleteral" text, "totalpayreceive" text) LANGUAGE sql STABLE AS $$
  WITH period AS (SELECT fromdate::timestamp::date AS f, obligation_to(fromdate, todate) AS t),
  clients AS (SELECT client FROM unnest(string_to_array(translate(ClientsID, ''' ', ''), ',')) AS client),
  series AS (
    SELECT cl.client, s.*, tr.*,
      coalesce(tr.cr, 0) + coalesce(tr.dr, 0)
        + CASE WHEN s.bf_lots < 0 THEN -s.bf_lots ELSE 0 END * s.lot_size / s.price_per * coalesce(s.bf_price, 0)
        - CASE WHEN s.bf_lots > 0 THEN s.bf_lots ELSE 0 END * s.lot_size / s.price_per * coalesce(s.bf_price, 0)
        + s.cf_lots * s.lot_size / s.price_per * coalesce(s.cf_price, 0) AS series_mtm
    FROM clients cl CROSS JOIN period p
    CROSS JOIN LATERAL obligation_series(cl.client, segment, Companyid, p.f, p.t) s
    CROSS JOIN LATERAL (SELECT sum(buy_lots) AS buy_lots, sum(buy_units) AS buy_units, sum(sell_lots) AS sell_lots, sum(sell_units) AS sell_units,
        avg(unit_price) AS unit_price, avg(unit_brokerage) AS unit_brokerage, avg(net_rate) AS net_rate, sum(amount_dr) AS dr, sum(amount_cr) AS cr
      FROM obligation_trades(cl.client, segment, Companyid, p.f, p.t) x WHERE x.series_id = s.series_id) tr),
  charges AS (
    SELECT cl.client, sum(Charges_ServiceTaxOnBrokerage) AS stax, sum(Charges_SebiFee) AS sebi, sum(Charges_TransactionCharges) AS tran,
      sum(Charges_ServiceTaxOnTranCharges) AS staxtran, min(Charges_OtherChargesName) AS other_name, sum(Charges_OtherCharges) AS other,
      sum(Charges_ServiceTaxOnOtherCharges) AS staxother
    FROM clients cl CROSS JOIN period p LEFT JOIN LATERAL obligation_charges(cl.client, segment, Companyid, p.f, p.t) ch ON true GROUP BY cl.client)
  SELECT s.client, trim(coalesce(c.cnt_firstName, '') || ' ' || coalesce(c.cnt_lastName, '')), s.symbol, to_char(s.expiry, 'DD-Mon-YYYY'),
    s.lot_size::numeric(18,2)::text, s.price_per::numeric(18,2)::text,
    obligation_text(CASE WHEN s.bf_lots > 0 THEN s.bf_lots END::numeric(28,6), '0.000000'),
    obligation_text(CASE WHEN s.bf_lots > 0 THEN s.bf_lots * s.lot_size / s.price_per END::numeric(28,2), '0.00'),
    obligation_text(CASE WHEN s.bf_lots < 0 THEN -s.bf_lots END::numeric(28,6), '0.000000'),
    obligation_text(CASE WHEN s.bf_lots < 0 THEN -s.bf_lots * s.lot_size / s.price_per END::numeric(28,2), '0.00'),
    obligation_text(CASE WHEN s.bf_lots <> 0 THEN s.bf_price END, '0.0'), obligation_text(CASE WHEN s.bf_lots <> 0 THEN s.bf_price END, '0.0'),
    obligation_text(CASE WHEN s.bf_lots > 0 THEN -(s.bf_lots * s.lot_size / s.price_per * s.bf_price) END::numeric(28,6), '0.000000'),
    obligation_text(CASE WHEN s.bf_lots < 0 THEN -s.bf_lots * s.lot_size / s.price_per * s.bf_price END::numeric(28,6), '0.000000'),
    obligation_text(s.buy_lots, '0.0'), obligation_text(s.buy_units::numeric(28,2), '0.0'), obligation_text(s.sell_lots, '0.0'), obligation_text(s.sell_units::numeric(28,2), '0.0'),
    s.unit_price::numeric(28,4)::text, obligation_text(s.unit_brokerage::numeric(28,4), '0.0'), s.net_rate::numeric(28,4)::text,
    obligation_text(s.dr::numeric(28,2), '0.0'), obligation_text(s.cr::numeric(28,2), '0.0'),
    obligation_text(CASE WHEN s.cf_lots > 0 THEN s.cf_lots END::numeric(28,6), '0.000000'),
    obligation_text(CASE WHEN s.cf_lots > 0 THEN s.cf_lots * s.lot_size / s.price_per END::numeric(28,2), '0.00'),
    obligation_text(CASE WHEN s.cf_lots < 0 THEN -s.cf_lots END::numeric(28,6), '0.000000'),
    obligation_text(CASE WHEN s.cf_lots < 0 THEN -s.cf_lots * s.lot_size / s.price_per END::numeric(28,2), '0.00'),
    obligation_text(s.cf_price, '0.0'), obligation_text(s.cf_price, '0.0'),
    obligation_text(CASE WHEN s.cf_lots > 0 THEN -(s.cf_lots * s.lot_size / s.price_per * s.cf_price) END::numeric(28,6), '0.000000'),
    obligation_text(CASE WHEN s.cf_lots < 0 THEN -s.cf_lots * s.lot_size / s.price_per * s.cf_price END::numeric(28,6), '0.000000'),
    s.series_mtm::numeric(28,2)::text, (sum(s.series_mtm) OVER (PARTITION BY s.client))::numeric(28,2)::text,
    ch.stax::text, ch.sebi::text, ch.tran::text, ch.staxtran::text, ch.other_name, ch.other::text, ch.staxother::text,
    (coalesce(ch.stax, 0) + coalesce(ch.sebi, 0) + coalesce(ch.tran, 0) + coalesce(ch.staxtran, 0) + coalesce(ch.other, 0) + coalesce(ch.staxother, 0))::text,
    m."ComMarginSummary_InitialMargin"::text, m."ComMarginSummary_AdditionalMargin"::text, m."ComMarginSummary_TenderMargin"::text,
    m."ComMarginSummary_DeliveryMargin"::text, m."ComMarginSummary_SpreadMargin"::text, m."ComMarginSummary_TotalMargin"::text,
    coalesce(m.coleteral, 0)::text, NULL::text
  FROM series s JOIN charges ch ON ch.client = s.client JOIN tbl_master_contact c ON c.cnt_internalId = s.client CROSS JOIN period p
  LEFT JOIN LATERAL obligation_margin(s.client, segment, Companyid, p.t) m ON true
  ORDER BY s.client, s.symbol, s.expiry $$;
