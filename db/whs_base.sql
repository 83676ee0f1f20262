-- Tables of whs_base that the code reads by raw SQL: only the columns it reads.
-- Load: mariadb -h127.0.0.1 -uone -pone -e "create database if not exists whs_base" && mariadb -h127.0.0.1 -uone -pone whs_base < db/whs_base.sql

-- Read by the sync client (MesSync.Client); a table that stands above gets the columns it lacks.

CREATE TABLE IF NOT EXISTS `users` (`id` varchar(191));
ALTER TABLE `users`
  ADD COLUMN IF NOT EXISTS `id` varchar(191),
  ADD COLUMN IF NOT EXISTS `nickname` varchar(191);
