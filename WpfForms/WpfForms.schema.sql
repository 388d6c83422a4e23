-- The database of saved filings (Microsoft SQL Server): sqlcmd -S <server> -d <database> -i WpfForms.schema.sql
-- form: a form by its class name. history: a saved filing of an abonent, form, period
-- ("kvartal_1-2026") and correction; its XML is the file <fh_form_code>.xml in the file store.
create table form (
  form_id int identity(1, 1) primary key,
  form_name varchar(100) not null unique
);

create table history (
  fh_form_code int identity(1, 1) primary key,
  fh_abn_id int not null,
  fh_form_id int not null references form (form_id),
  fh_period varchar(30) not null,
  fh_corr int not null,
  fh_date_delete datetime null
);
