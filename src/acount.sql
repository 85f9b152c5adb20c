CREATE DATABASE IF NOT EXISTS `acount` CHARACTER SET utf8mb4;
USE `acount`;

CREATE TABLE IF NOT EXISTS `tài khoản ngân hàng` (
  `Số tài khoản` VARCHAR(50) NOT NULL PRIMARY KEY,
  `Số dư` DECIMAL(18,2) NOT NULL
);

-- Expense.ListViewLoad reads SELECT * by position: amount, date, category, account.
CREATE TABLE IF NOT EXISTS `tiêu` (
  `Số tiền` DECIMAL(18,2) NOT NULL,
  `Ngày chi` DATE NOT NULL,
  `Loại` VARCHAR(50) NOT NULL,
  `Tài khoản` VARCHAR(50) NOT NULL
);
