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
