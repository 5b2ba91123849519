-- The relational database the SQL data readers of the sample data read (see .ci/postgres).
DROP TABLE IF EXISTS public.sales;
DROP TABLE IF EXISTS public.orders;
DROP TABLE IF EXISTS public.cities;
CREATE TABLE public.cities (code varchar(8) PRIMARY KEY, name varchar(40));
CREATE TABLE public.sales (month varchar(7), city varchar(8) REFERENCES public.cities(code), product varchar(8), amount numeric(12, 2));
INSERT INTO public.cities VALUES ('MI', 'Milano'), ('NY', 'New York City'), ('BO', 'Boston');
INSERT INTO public.sales VALUES ('2026-12', 'MI', 'P3', 40), ('2026-12', 'NY', 'P3', 60), ('2026-11', 'BO', 'P2', 35.5);
CREATE TABLE public.orders ("OrderDate" varchar(10), "Customer" varchar(8), "Customer name" varchar(40), "Country" varchar(4), "Amount" numeric(12, 2));
INSERT INTO public.orders VALUES ('2026-03-02', 'C1', 'Acme Corp', 'IT', 1200), ('2026-03-02', 'C2', 'Globex', 'US', 300),
  ('2026-03-09', 'C1', 'Acme Corp', 'IT', 450), ('2026-03-16', 'C3', 'Initech', 'US', 980);
