-- Database schema at version 133 (the shape DBClass.UpdateDBStructure leaves), for a new empty database:
--   mysql <dbname> < seltalor.sql
-- Shared rows (owner_id -1) only; the rows of each company are made when the company is registered.

CREATE TABLE `brand` (
  `brand_id` int(11) NOT NULL AUTO_INCREMENT,
  `brand_name` varchar(100) DEFAULT NULL,
  `owner_id` int(11) NOT NULL,
  PRIMARY KEY (`brand_id`),
  KEY `owner_id` (`owner_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `common_currency` (
  `row_id` int(11) NOT NULL AUTO_INCREMENT,
  `owner_id` int(11) NOT NULL,
  `currency_code` varchar(3) NOT NULL,
  `currency_symbol` varchar(5) DEFAULT NULL,
  `currency_name` varchar(100) NOT NULL,
  `format_id` tinyint(4) DEFAULT 0,
  PRIMARY KEY (`row_id`),
  UNIQUE KEY `currency_code_UNIQUE` (`currency_code`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `cost_log` (
  `row_id` int(11) NOT NULL AUTO_INCREMENT,
  `goods_id` int(11) NOT NULL DEFAULT -1,
  `in_cost_small_unit` decimal(16,6) NOT NULL DEFAULT 0.000000,
  `need_update_balance_cost` tinyint(4) NOT NULL DEFAULT 1,
  `need_update_cost_after_now` tinyint(4) NOT NULL DEFAULT 1,
  `owner_id` int(11) NOT NULL,
  `voucher_date` datetime DEFAULT NULL,
  `voucher_id` int(11) NOT NULL DEFAULT -1,
  PRIMARY KEY (`row_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `currency` (
  `row_id` int(11) NOT NULL AUTO_INCREMENT,
  `owner_id` int(11) NOT NULL,
  `currency_code` varchar(3) NOT NULL,
  `currency_symbol` varchar(5) DEFAULT NULL,
  `currency_name` varchar(30) NOT NULL,
  `format_id` tinyint(4) DEFAULT 0,
  `is_primary` tinyint(4) DEFAULT 0,
  `ex_rate` decimal(16,6) NOT NULL DEFAULT 0.000000,
  `updated_date_ex_rate` datetime DEFAULT NULL,
  PRIMARY KEY (`row_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `customer_category` (
  `category_id` int(11) NOT NULL AUTO_INCREMENT,
  `category_name` varchar(100) DEFAULT NULL,
  `owner_id` int(11) NOT NULL,
  PRIMARY KEY (`category_id`),
  KEY `owner_id` (`owner_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `customer_exclusive_price` (
  `row_id` int(11) NOT NULL AUTO_INCREMENT,
  `big_unit_id` int(11) NOT NULL DEFAULT -1,
  `created_by` int(11) NOT NULL DEFAULT -1,
  `created_datetime` datetime NOT NULL DEFAULT current_timestamp(),
  `customer_id` int(11) NOT NULL DEFAULT -1,
  `exclusive_price_big_unit` decimal(16,6) NOT NULL DEFAULT 0.000000,
  `exclusive_price_small_unit` decimal(16,6) NOT NULL DEFAULT 0.000000,
  `goods_id` int(11) NOT NULL DEFAULT -1,
  `modified_by` int(11) DEFAULT NULL,
  `modified_datetime` datetime DEFAULT NULL,
  `owner_id` int(11) NOT NULL,
  `small_unit_id` int(11) NOT NULL DEFAULT -1,
  PRIMARY KEY (`row_id`),
  KEY `owner_id` (`owner_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `customer_price_level` (
  `is_enabled` tinyint(4) NOT NULL DEFAULT 1,
  `is_reserved` tinyint(4) NOT NULL DEFAULT 0,
  `owner_id` int(11) NOT NULL,
  `price_level_id` int(11) NOT NULL DEFAULT -1,
  `price_level_name` varchar(100) DEFAULT NULL,
  KEY `owner_id` (`owner_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `customer_supplier` (
  `row_id` int(11) NOT NULL AUTO_INCREMENT,
  `category_id` int(11) NOT NULL DEFAULT -1,
  `created_by` int(11) NOT NULL DEFAULT -1,
  `created_datetime` datetime NOT NULL DEFAULT current_timestamp(),
  `cs_name` varchar(100) NOT NULL,
  `cs_code` varchar(30) DEFAULT NULL,
  `description` varchar(500) DEFAULT NULL,
  `currency_id` int(11) NOT NULL DEFAULT -1,
  `discount_rate_percentage` decimal(5,2) NOT NULL DEFAULT 100.00 COMMENT '单位：百分比',
  `initial_due` decimal(22,6) NOT NULL DEFAULT 0.000000 COMMENT '初始应收款',
  `initial_ex_rate` decimal(16,6) NOT NULL DEFAULT 1.000000,
  `invoice_tax_no` varchar(100) DEFAULT NULL,
  `is_reserved` tinyint(4) NOT NULL DEFAULT 0,
  `modified_by` int(11) DEFAULT NULL,
  `modified_datetime` datetime DEFAULT NULL,
  `owner_id` int(11) NOT NULL,
  `price_level_for_not_set` int(11) NOT NULL DEFAULT -1,
  `price_level_id` int(11) NOT NULL DEFAULT -1,
  `status_id` int(11) NOT NULL DEFAULT 0,
  `supplier_category_id` int(11) NOT NULL DEFAULT -1,
  `type` int(11) NOT NULL DEFAULT 0,
  `is_shipping_company` tinyint(4) NOT NULL DEFAULT 0,
  `payment_terms_id` int(11) NOT NULL DEFAULT -1,
  `delivery_way_id` int(11) NOT NULL DEFAULT -1,
  PRIMARY KEY (`row_id`),
  UNIQUE KEY `uk_type_code` (`owner_id`,`type`,`cs_code`),
  KEY `owner_id` (`owner_id`),
  KEY `cs_code` (`cs_code`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `customer_supplier_addr` (
  `address_id` int(11) NOT NULL AUTO_INCREMENT,
  `address` varchar(300) DEFAULT NULL,
  `route_id` int(11) NOT NULL DEFAULT -1,
  `contact` varchar(512) DEFAULT NULL,
  `customer_supplier_id` int(11) NOT NULL DEFAULT -1,
  `email` varchar(254) DEFAULT NULL,
  `is_default` tinyint(4) NOT NULL DEFAULT 0,
  `mobile` varchar(100) DEFAULT NULL,
  `owner_id` int(11) NOT NULL,
  `remark` varchar(1000) DEFAULT NULL,
  `tel` varchar(100) DEFAULT NULL,
  `wechat` varchar(100) DEFAULT NULL,
  `fax` varchar(30) DEFAULT NULL,
  PRIMARY KEY (`address_id`),
  KEY `customer_supplier_id` (`customer_supplier_id`),
  KEY `owner_id` (`owner_id`),
  KEY `idx_owner_cs_addr` (`owner_id`,`customer_supplier_id`,`address`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `customer_supplier_contact` (
  `row_id` int(11) NOT NULL AUTO_INCREMENT,
  `customer_supplier_id` int(11) NOT NULL,
  `owner_id` int(11) NOT NULL,
  `contact` varchar(512) DEFAULT NULL,
  `mobile` varchar(30) DEFAULT NULL,
  `tel` varchar(100) DEFAULT NULL,
  `fax` varchar(30) DEFAULT NULL,
  `wechat` varchar(30) DEFAULT NULL,
  `email` varchar(50) DEFAULT NULL,
  `remark` varchar(1000) DEFAULT NULL,
  `is_default` int(11) NOT NULL DEFAULT 0,
  PRIMARY KEY (`row_id`),
  KEY `customer_supplier_id` (`customer_supplier_id`),
  KEY `owner_id` (`owner_id`),
  KEY `idx_owner_cs_contact` (`owner_id`,`customer_supplier_id`,`contact`,`tel`,`email`,`fax`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `db_version` (
  `modified_datetime` datetime DEFAULT NULL,
  `owner_id` int(11) NOT NULL,
  `version_no` int(11) NOT NULL DEFAULT 0,
  PRIMARY KEY (`owner_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `delivery_status` (
  `owner_id` int(11) NOT NULL DEFAULT -1,
  `row_id` int(11) NOT NULL AUTO_INCREMENT,
  `note` varchar(100) NOT NULL,
  PRIMARY KEY (`row_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `delivery_way` (
  `owner_id` int(11) NOT NULL DEFAULT -1,
  `row_id` int(11) NOT NULL AUTO_INCREMENT,
  `note` varchar(100) NOT NULL,
  PRIMARY KEY (`row_id`),
  KEY `owner_id` (`owner_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `dept` (
  `dept_id` int(11) NOT NULL AUTO_INCREMENT,
  `dept_name` varchar(50) DEFAULT NULL,
  `owner_id` int(11) NOT NULL,
  `is_valid` tinyint(4) NOT NULL DEFAULT 1,
  PRIMARY KEY (`dept_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `employee` (
  `row_id` int(11) NOT NULL AUTO_INCREMENT,
  `owner_id` int(11) NOT NULL,
  `code` varchar(30) DEFAULT NULL,
  `fullname` varchar(50) NOT NULL,
  `dept_id` int(11) NOT NULL DEFAULT -1,
  `mobile` varchar(30) DEFAULT NULL,
  `email` varchar(100) DEFAULT NULL,
  `remark` varchar(1000) DEFAULT NULL,
  `on_job` tinyint(3) NOT NULL DEFAULT 1,
  `is_salesperson` tinyint(3) unsigned NOT NULL DEFAULT 1,
  `is_buyer` tinyint(3) unsigned NOT NULL DEFAULT 1,
  `is_payer` tinyint(3) unsigned NOT NULL DEFAULT 1,
  `is_payee` tinyint(3) unsigned NOT NULL DEFAULT 1,
  `related_user_id` int(11) NOT NULL DEFAULT -1,
  `created_datetime` datetime NOT NULL DEFAULT current_timestamp(),
  `date_of_birth` datetime DEFAULT NULL,
  `date_of_joining` datetime DEFAULT NULL,
  `date_of_resignation` datetime DEFAULT NULL,
  `bank_account` varchar(200) DEFAULT NULL,
  PRIMARY KEY (`row_id`),
  KEY `owner_id` (`owner_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `expense` (
  `expense_id` int(11) NOT NULL AUTO_INCREMENT,
  `voucher_no` varchar(30) NOT NULL,
  `created_by` int(11) NOT NULL DEFAULT -1,
  `created_datetime` datetime NOT NULL DEFAULT current_timestamp(),
  `modified_by` int(11) DEFAULT NULL,
  `modified_datetime` datetime DEFAULT NULL,
  `owner_id` int(11) NOT NULL,
  `total_amount` decimal(22,6) NOT NULL DEFAULT 0.000000,
  `voucher_date` datetime DEFAULT NULL,
  PRIMARY KEY (`expense_id`),
  UNIQUE KEY `uk_voucher_no` (`owner_id`,`voucher_no`),
  KEY `owner_id` (`owner_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `expense_category` (
  `category_id` int(11) NOT NULL AUTO_INCREMENT,
  `category_name` varchar(100) DEFAULT NULL,
  `owner_id` int(11) NOT NULL,
  PRIMARY KEY (`category_id`),
  KEY `owner_id` (`owner_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `field` (
  `field_id` int(11) NOT NULL AUTO_INCREMENT,
  `field_name` varchar(100) DEFAULT NULL,
  `sort_id` int(11) NOT NULL DEFAULT 0,
  PRIMARY KEY (`field_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `goods` (
  `goods_id` int(11) NOT NULL AUTO_INCREMENT,
  `barcode` varchar(100) DEFAULT NULL,
  `big_unit_id` int(11) NOT NULL DEFAULT -1,
  `brand_id` int(11) NOT NULL DEFAULT -1,
  `category_id` int(11) NOT NULL DEFAULT -1,
  `track_inventory` tinyint(4) NOT NULL DEFAULT 1,
  `enabled_double_units` tinyint(4) NOT NULL DEFAULT 0,
  `goods_code` varchar(100) NOT NULL,
  `goods_name` varchar(500) DEFAULT NULL,
  `goods_no` varchar(100) DEFAULT NULL,
  `group_id` int(11) NOT NULL DEFAULT -1,
  `has_spec_id_1` tinyint(4) NOT NULL DEFAULT 0,
  `has_spec_id_2` tinyint(4) NOT NULL DEFAULT 0,
  `has_spec_id_3` tinyint(4) NOT NULL DEFAULT 0,
  `initial_amount` decimal(22,6) NOT NULL DEFAULT 0.000000 COMMENT '初始总金额',
  `initial_qty` decimal(16,6) NOT NULL DEFAULT 0.000000,
  `initial_unit_cost` decimal(16,6) NOT NULL DEFAULT 0.000000,
  `is_multi_spec` tinyint(4) NOT NULL DEFAULT 0,
  `is_specific` tinyint(4) NOT NULL DEFAULT 0,
  `is_valid` tinyint(4) NOT NULL DEFAULT 1,
  `min_stock` decimal(16,6) DEFAULT 0.000000,
  `model` varchar(200) DEFAULT NULL,
  `owner_id` int(11) NOT NULL,
  `purchase_price` decimal(16,6) NOT NULL DEFAULT 0.000000,
  `updated_datetime_purchase` datetime NOT NULL DEFAULT current_timestamp(),
  `purchase_price_big_unit` decimal(16,6) NOT NULL DEFAULT 0.000000,
  `qty_in_stock` decimal(16,6) NOT NULL DEFAULT 0.000000,
  `remark` varchar(1000) DEFAULT NULL,
  `retail_price` decimal(16,6) NOT NULL DEFAULT 0.000000,
  `retail_price_big_unit` decimal(16,6) NOT NULL DEFAULT 0.000000,
  `small_unit_id` int(11) NOT NULL DEFAULT -1,
  `spec` varchar(200) DEFAULT NULL,
  `spec_id_1` int(11) NOT NULL DEFAULT -1,
  `spec_id_2` int(11) NOT NULL DEFAULT -1,
  `spec_id_3` int(11) NOT NULL DEFAULT -1,
  `spec_type_id_1` int(11) NOT NULL DEFAULT -1,
  `spec_type_id_2` int(11) NOT NULL DEFAULT -1,
  `spec_type_id_3` int(11) NOT NULL DEFAULT -1,
  `udf1` varchar(200) DEFAULT NULL COMMENT '自定义1',
  `udf2` varchar(200) DEFAULT NULL COMMENT '自定义2',
  `udf3` varchar(200) DEFAULT NULL COMMENT '自定义3',
  `udf4` varchar(200) DEFAULT NULL COMMENT '自定义4',
  `udf5` varchar(200) DEFAULT NULL,
  `udf_price1` decimal(16,6) NOT NULL DEFAULT 0.000000,
  `udf_price1_big_unit` decimal(16,6) NOT NULL DEFAULT 0.000000,
  `udf_price2` decimal(16,6) NOT NULL DEFAULT 0.000000,
  `udf_price2_big_unit` decimal(16,6) NOT NULL DEFAULT 0.000000,
  `udf_price3` decimal(16,6) NOT NULL DEFAULT 0.000000,
  `udf_price3_big_unit` decimal(16,6) NOT NULL DEFAULT 0.000000,
  `udf_price4` decimal(16,6) NOT NULL DEFAULT 0.000000,
  `udf_price4_big_unit` decimal(16,6) NOT NULL DEFAULT 0.000000,
  `udf_price5` decimal(16,6) NOT NULL DEFAULT 0.000000,
  `limit_price` decimal(16,6) NOT NULL DEFAULT 0.000000,
  `udf_price5_big_unit` decimal(16,6) NOT NULL DEFAULT 0.000000,
  `limit_price_big_unit` decimal(16,6) NOT NULL DEFAULT 0.000000,
  `unit_conversion_rate` decimal(10,6) NOT NULL DEFAULT 1.000000,
  `wholesale_price` decimal(16,6) NOT NULL DEFAULT 0.000000,
  `wholesale_price_big_unit` decimal(16,6) NOT NULL DEFAULT 0.000000,
  `created_datetime` datetime NOT NULL DEFAULT current_timestamp(),
  `enabled_batch_no` tinyint(4) NOT NULL DEFAULT 0,
  `enabled_inventory_alert` int(11) NOT NULL DEFAULT 1,
  `currency_id_purchase` int(11) NOT NULL DEFAULT -1,
  `ex_rate_purchase` decimal(16,6) NOT NULL DEFAULT 1.000000,
  PRIMARY KEY (`goods_id`),
  UNIQUE KEY `uk_goods_code` (`owner_id`,`goods_code`),
  KEY `owner_id` (`owner_id`),
  KEY `goods_code` (`goods_code`),
  KEY `barcode` (`barcode`),
  KEY `category_id` (`category_id`),
  KEY `index_owner_valid_code` (`owner_id`,`is_valid`,`goods_code`),
  KEY `small_unit_id` (`small_unit_id`),
  KEY `big_unit_id` (`big_unit_id`),
  KEY `brand_id` (`brand_id`),
  KEY `idx_owner_barcode` (`owner_id`,`barcode`),
  KEY `idx_owner_category` (`owner_id`,`category_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `goods_batch_no` (
  `batch_id` int(11) NOT NULL AUTO_INCREMENT,
  `owner_id` int(11) NOT NULL,
  `goods_id` int(11) NOT NULL,
  `batch_no` varchar(50) DEFAULT NULL,
  `production_date` date DEFAULT NULL,
  `displayed_production_date` varchar(10) DEFAULT NULL,
  `shelf_life` int(11) DEFAULT NULL,
  `unit_id` tinyint(4) NOT NULL DEFAULT 0,
  `expiration_date` date DEFAULT NULL,
  `displayed_expiration_date` varchar(10) DEFAULT NULL,
  `warning_days` int(11) DEFAULT NULL,
  PRIMARY KEY (`batch_id`),
  KEY `owner_id` (`owner_id`),
  KEY `production_date` (`production_date`),
  KEY `expiration_date` (`expiration_date`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `goods_category` (
  `category_id` int(11) NOT NULL AUTO_INCREMENT,
  `category_name` varchar(100) NOT NULL,
  `is_sys` tinyint(4) NOT NULL DEFAULT 0,
  `level` int(11) NOT NULL DEFAULT 0,
  `owner_id` int(11) NOT NULL,
  `parent_category_id` int(11) NOT NULL DEFAULT -1,
  PRIMARY KEY (`category_id`),
  KEY `owner_id` (`owner_id`),
  KEY `level` (`level`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `goods_detail` (
  `goods_id` int(11) NOT NULL,
  `owner_id` int(11) NOT NULL,
  `detail` varchar(5000) DEFAULT NULL,
  PRIMARY KEY (`goods_id`),
  KEY `owner_id` (`owner_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `goods_group` (
  `group_id` int(11) NOT NULL AUTO_INCREMENT,
  `owner_id` int(11) NOT NULL,
  `remark` varchar(1000) DEFAULT NULL,
  PRIMARY KEY (`group_id`),
  KEY `owner_id` (`owner_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `goods_initial` (
  `row_id` int(11) NOT NULL AUTO_INCREMENT,
  `goods_id` int(11) NOT NULL DEFAULT -1,
  `initial_amount` decimal(22,6) NOT NULL DEFAULT 0.000000,
  `initial_qty` decimal(16,6) NOT NULL DEFAULT 0.000000,
  `initial_qty_small_unit` decimal(16,6) NOT NULL DEFAULT 0.000000,
  `initial_unit_cost` decimal(16,6) NOT NULL DEFAULT 0.000000,
  `location` varchar(100) DEFAULT NULL,
  `owner_id` int(11) NOT NULL,
  `warehouse_id` int(11) NOT NULL DEFAULT -1,
  `batch_id` int(11) NOT NULL DEFAULT -1,
  PRIMARY KEY (`row_id`),
  KEY `owner_id` (`owner_id`),
  KEY `warehouse_id` (`warehouse_id`),
  KEY `goods_id` (`goods_id`),
  KEY `index_owner_goods_id_warehouse_id` (`owner_id`,`goods_id`,`warehouse_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `goods_inventory_alert` (
  `row_id` int(11) NOT NULL AUTO_INCREMENT,
  `owner_id` int(11) NOT NULL,
  `warehouse_id` int(11) NOT NULL,
  `goods_id` int(11) NOT NULL,
  `min_qty_small_unit` decimal(16,6) NOT NULL DEFAULT 0.000000,
  PRIMARY KEY (`row_id`),
  KEY `owner_id` (`owner_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `goods_pic` (
  `big_pic` mediumblob DEFAULT NULL,
  `big_pic10` mediumblob DEFAULT NULL,
  `big_pic11` mediumblob DEFAULT NULL,
  `big_pic12` mediumblob DEFAULT NULL,
  `big_pic13` mediumblob DEFAULT NULL,
  `big_pic14` mediumblob DEFAULT NULL,
  `big_pic15` mediumblob DEFAULT NULL,
  `big_pic16` mediumblob DEFAULT NULL,
  `big_pic2` mediumblob DEFAULT NULL,
  `big_pic3` mediumblob DEFAULT NULL,
  `big_pic4` mediumblob DEFAULT NULL,
  `big_pic5` mediumblob DEFAULT NULL,
  `big_pic6` mediumblob DEFAULT NULL,
  `big_pic7` mediumblob DEFAULT NULL,
  `big_pic8` mediumblob DEFAULT NULL,
  `big_pic9` mediumblob DEFAULT NULL,
  `goods_id` int(11) NOT NULL DEFAULT -1,
  `owner_id` int(11) NOT NULL,
  `small_pic` mediumblob DEFAULT NULL,
  `small_pic10` mediumblob DEFAULT NULL,
  `small_pic11` mediumblob DEFAULT NULL,
  `small_pic12` mediumblob DEFAULT NULL,
  `small_pic13` mediumblob DEFAULT NULL,
  `small_pic14` mediumblob DEFAULT NULL,
  `small_pic15` mediumblob DEFAULT NULL,
  `small_pic16` mediumblob DEFAULT NULL,
  `small_pic2` mediumblob DEFAULT NULL,
  `small_pic3` mediumblob DEFAULT NULL,
  `small_pic4` mediumblob DEFAULT NULL,
  `small_pic5` mediumblob DEFAULT NULL,
  `small_pic6` mediumblob DEFAULT NULL,
  `small_pic7` mediumblob DEFAULT NULL,
  `small_pic8` mediumblob DEFAULT NULL,
  `small_pic9` mediumblob DEFAULT NULL,
  PRIMARY KEY (`goods_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `goods_position` (
  `position_id` int(11) NOT NULL AUTO_INCREMENT,
  `position` varchar(50) DEFAULT NULL,
  `owner_id` int(11) NOT NULL,
  `warehouse_id` int(11) NOT NULL,
  `floor_no` int(11) NOT NULL,
  `status_id` tinyint(4) NOT NULL DEFAULT 0,
  `remark` varchar(50) DEFAULT NULL,
  PRIMARY KEY (`position_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `goods_spec` (
  `spec_id` int(11) NOT NULL AUTO_INCREMENT,
  `owner_id` int(11) NOT NULL,
  `spec_name` varchar(100) DEFAULT NULL,
  `spec_type_id` int(11) NOT NULL DEFAULT -1,
  PRIMARY KEY (`spec_id`),
  KEY `owner_id` (`owner_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `goods_spec_type` (
  `spec_type_id` int(11) NOT NULL AUTO_INCREMENT,
  `owner_id` int(11) NOT NULL,
  `spec_type_name` varchar(100) DEFAULT NULL,
  PRIMARY KEY (`spec_type_id`),
  KEY `owner_id` (`owner_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `goods_transfer` (
  `row_id` int(11) NOT NULL AUTO_INCREMENT,
  `owner_id` int(11) NOT NULL,
  `entity_id` int(11) NOT NULL DEFAULT 0,
  `warehouse_id_from` int(11) NOT NULL,
  `warehouse_id_to` int(11) NOT NULL,
  `handled_by_id_from` int(11) NOT NULL DEFAULT -1,
  `handled_by_id_to` int(11) NOT NULL DEFAULT -1,
  `voucher_no` varchar(30) NOT NULL,
  `voucher_date` datetime DEFAULT NULL,
  `description` varchar(1000) DEFAULT NULL,
  `total_qty` decimal(16,6) NOT NULL DEFAULT 0.000000,
  `created_by` int(11) NOT NULL,
  `created_datetime` datetime NOT NULL DEFAULT current_timestamp(),
  `modified_by` int(11) DEFAULT NULL,
  `modified_datetime` datetime DEFAULT NULL,
  PRIMARY KEY (`row_id`),
  UNIQUE KEY `uk_voucher_no` (`owner_id`,`voucher_no`),
  KEY `owner_id` (`owner_id`),
  KEY `idx_owner_date` (`owner_id`,`voucher_date`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci COMMENT='调拨单';

CREATE TABLE `income` (
  `income_id` int(11) NOT NULL AUTO_INCREMENT,
  `created_by` int(11) NOT NULL DEFAULT -1,
  `created_datetime` datetime NOT NULL DEFAULT current_timestamp(),
  `modified_by` int(11) DEFAULT NULL,
  `modified_datetime` datetime DEFAULT NULL,
  `owner_id` int(11) NOT NULL,
  `total_amount` decimal(22,6) NOT NULL DEFAULT 0.000000,
  `voucher_date` datetime DEFAULT NULL,
  `voucher_no` varchar(30) NOT NULL,
  PRIMARY KEY (`income_id`),
  UNIQUE KEY `uk_voucher_no` (`owner_id`,`voucher_no`),
  KEY `owner_id` (`owner_id`),
  KEY `voucher_date` (`voucher_date`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `income_category` (
  `category_id` int(11) NOT NULL AUTO_INCREMENT,
  `category_name` varchar(100) DEFAULT NULL,
  `owner_id` int(11) NOT NULL,
  PRIMARY KEY (`category_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `internal_stockin` (
  `row_id` int(11) NOT NULL AUTO_INCREMENT,
  `owner_id` int(11) NOT NULL,
  `entity_id` int(11) NOT NULL DEFAULT 0,
  `handled_by` int(11) NOT NULL DEFAULT -1 COMMENT '经手人',
  `voucher_no` varchar(30) NOT NULL,
  `voucher_date` datetime DEFAULT NULL,
  `description` varchar(1000) DEFAULT NULL,
  `total_qty` decimal(16,6) NOT NULL DEFAULT 0.000000,
  `total_amount` decimal(22,6) NOT NULL DEFAULT 0.000000,
  `created_by` int(11) NOT NULL,
  `created_datetime` datetime NOT NULL DEFAULT current_timestamp(),
  `modified_by` int(11) DEFAULT NULL,
  `modified_datetime` datetime DEFAULT NULL,
  `dept_id` int(11) NOT NULL DEFAULT -1,
  PRIMARY KEY (`row_id`),
  UNIQUE KEY `uk_voucher_no` (`owner_id`,`voucher_no`),
  KEY `owner_id` (`owner_id`),
  KEY `idx_owner_date` (`owner_id`,`voucher_date`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `internal_stockout` (
  `row_id` int(11) NOT NULL AUTO_INCREMENT,
  `owner_id` int(11) NOT NULL,
  `entity_id` int(11) NOT NULL DEFAULT 0,
  `handled_by` int(11) NOT NULL DEFAULT -1 COMMENT '经手人',
  `voucher_no` varchar(30) NOT NULL,
  `voucher_date` datetime DEFAULT NULL,
  `description` varchar(1000) DEFAULT NULL,
  `total_qty` decimal(16,6) NOT NULL DEFAULT 0.000000,
  `total_amount` decimal(22,6) NOT NULL DEFAULT 0.000000,
  `created_by` int(11) NOT NULL,
  `created_datetime` datetime NOT NULL DEFAULT current_timestamp(),
  `modified_by` int(11) DEFAULT NULL,
  `modified_datetime` datetime DEFAULT NULL,
  `dept_id` int(11) NOT NULL DEFAULT -1,
  PRIMARY KEY (`row_id`),
  UNIQUE KEY `uk_voucher_no` (`owner_id`,`voucher_no`),
  KEY `owner_id` (`owner_id`),
  KEY `idx_owner_date` (`owner_id`,`voucher_date`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `invoice_type` (
  `owner_id` int(11) NOT NULL DEFAULT -1,
  `id` int(11) NOT NULL,
  `note` varchar(30) NOT NULL,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `license_plate_no` (
  `owner_id` int(11) NOT NULL DEFAULT -1,
  `row_id` int(11) NOT NULL AUTO_INCREMENT,
  `plate_no` varchar(50) NOT NULL,
  PRIMARY KEY (`row_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `log_login` (
  `row_id` int(11) NOT NULL AUTO_INCREMENT,
  `login_datetime` datetime NOT NULL DEFAULT current_timestamp(),
  `owner_id` int(11) NOT NULL,
  `user_id` int(11) NOT NULL DEFAULT -1,
  PRIMARY KEY (`row_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `make_payment_vs_receive_items` (
  `row_id` int(11) NOT NULL AUTO_INCREMENT,
  `owner_id` int(11) NOT NULL,
  `entity_id` int(11) NOT NULL DEFAULT 0,
  `payment_id` int(30) NOT NULL,
  `from_doc_type_id` int(11) NOT NULL DEFAULT -1,
  `piid` int(11) NOT NULL DEFAULT -1,
  `currency_id` int(11) NOT NULL DEFAULT -1,
  `ex_rate` decimal(16,6) NOT NULL DEFAULT 1.000000,
  `payment` decimal(22,6) NOT NULL DEFAULT 0.000000,
  `poid` int(11) NOT NULL DEFAULT -1,
  `created_by` int(11) DEFAULT NULL,
  `created_datetime` datetime NOT NULL DEFAULT current_timestamp(),
  `modified_by` int(11) DEFAULT NULL,
  `modified_datetime` datetime DEFAULT NULL,
  PRIMARY KEY (`row_id`),
  KEY `owner_id` (`owner_id`),
  KEY `mpid` (`payment_id`),
  KEY `from_doc_type_id` (`from_doc_type_id`),
  KEY `piid` (`piid`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `max_barcode` (
  `max_number` bigint(20) NOT NULL DEFAULT 0,
  `owner_id` int(11) NOT NULL,
  `len_of_barcode` tinyint(4) NOT NULL DEFAULT 13,
  `prefix_type` tinyint(4) NOT NULL DEFAULT 0,
  `fixed_prefix` varchar(4) NOT NULL DEFAULT '0000',
  PRIMARY KEY (`owner_id`),
  KEY `owner_id` (`owner_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `max_cs_code` (
  `row_id` int(11) NOT NULL AUTO_INCREMENT,
  `owner_id` int(11) NOT NULL,
  `customer_max_number` bigint(20) NOT NULL DEFAULT 0,
  `supplier_max_number` bigint(20) NOT NULL DEFAULT 0,
  PRIMARY KEY (`row_id`),
  KEY `owner_id` (`owner_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `max_employee_code` (
  `row_id` int(11) NOT NULL AUTO_INCREMENT,
  `owner_id` int(11) NOT NULL,
  `max_number` int(11) NOT NULL DEFAULT 0,
  PRIMARY KEY (`row_id`),
  KEY `owner_id` (`owner_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `max_goods_code` (
  `max_number` bigint(20) NOT NULL,
  `owner_id` int(11) NOT NULL,
  PRIMARY KEY (`owner_id`),
  KEY `owner_id` (`owner_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `money_io` (
  `row_id` int(11) NOT NULL AUTO_INCREMENT,
  `amount` decimal(22,6) NOT NULL DEFAULT 0.000000 COMMENT '金额',
  `brief` varchar(30) DEFAULT NULL,
  `created_by` int(11) NOT NULL DEFAULT -1,
  `created_datetime` datetime NOT NULL DEFAULT current_timestamp(),
  `customer_supplier_id` int(11) NOT NULL DEFAULT -1,
  `due_added` decimal(22,6) NOT NULL COMMENT '应收/应付增加',
  `income_expense_category_id` int(11) NOT NULL DEFAULT -1,
  `is_valid` tinyint(4) NOT NULL DEFAULT 1,
  `modified_by` int(11) DEFAULT NULL,
  `modified_datetime` datetime DEFAULT NULL,
  `owner_id` int(11) NOT NULL,
  `paid` decimal(22,6) NOT NULL DEFAULT 0.000000 COMMENT '本次已收/已付',
  `remark` varchar(1000) DEFAULT NULL,
  `settlement_account_id` int(11) NOT NULL DEFAULT -1,
  `voucher_date` datetime DEFAULT NULL,
  `currency_id` int(11) NOT NULL DEFAULT -1,
  `ex_rate` decimal(16,6) NOT NULL DEFAULT 1.000000,
  `voucher_id` int(11) NOT NULL DEFAULT -1,
  `voucher_type_id` int(11) NOT NULL DEFAULT -1,
  PRIMARY KEY (`row_id`),
  KEY `customer_supplier_id` (`customer_supplier_id`),
  KEY `voucher_date` (`voucher_date`),
  KEY `owner_id` (`owner_id`),
  KEY `voucher_type_id` (`voucher_type_id`),
  KEY `idx_owner_date_cs_type` (`owner_id`,`voucher_date`,`customer_supplier_id`,`voucher_type_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `owner` (
  `owner_id` int(11) NOT NULL AUTO_INCREMENT,
  `address` varchar(1000) DEFAULT NULL,
  `contact` varchar(100) DEFAULT NULL,
  `email` varchar(254) DEFAULT NULL,
  `field_id` int(11) NOT NULL DEFAULT -1,
  `mobile` varchar(100) DEFAULT NULL,
  `owner_name` varchar(100) DEFAULT NULL,
  `server_id` tinyint(4) NOT NULL DEFAULT 1,
  `is_actiaved_ylk_cloud` tinyint(4) NOT NULL DEFAULT 0,
  `remark` varchar(1000) DEFAULT NULL,
  `is_from_ms_store` tinyint(4) NOT NULL DEFAULT 0,
  `trial_begin_date` datetime NOT NULL DEFAULT current_timestamp(),
  `restricted_qty_of_voucher` int(11) DEFAULT 30,
  `tel` varchar(100) DEFAULT NULL,
  `fax` varchar(30) DEFAULT NULL,
  `restricted_qty_of_goods` int(11) DEFAULT 200,
  `restricted_qty_of_user` int(11) DEFAULT 2,
  `restricted_qty_of_warehouse` int(11) DEFAULT 1,
  `bank_account` varchar(300) DEFAULT NULL,
  `logo` mediumblob DEFAULT NULL,
  PRIMARY KEY (`owner_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `payment_bill` (
  `payment_id` int(11) NOT NULL AUTO_INCREMENT,
  `account_period` date DEFAULT NULL,
  `created_by` int(11) NOT NULL DEFAULT -1,
  `created_datetime` datetime NOT NULL DEFAULT current_timestamp(),
  `description` varchar(1000) DEFAULT NULL,
  `currency_id` int(11) NOT NULL DEFAULT -1,
  `ex_rate` decimal(16,6) NOT NULL DEFAULT 1.000000,
  `modified_by` int(11) DEFAULT NULL,
  `modified_datetime` datetime DEFAULT NULL,
  `owner_id` int(11) NOT NULL,
  `payer_id` int(11) NOT NULL DEFAULT -1,
  `supplier_id` int(11) NOT NULL DEFAULT -1,
  `total_amount` decimal(22,6) NOT NULL DEFAULT 0.000000,
  `payment_mode_id` int(11) NOT NULL DEFAULT -1,
  `voucher_date` datetime NOT NULL,
  `voucher_no` varchar(30) NOT NULL,
  `row_id_money_io` int(11) NOT NULL DEFAULT -1,
  `from_doc_type` int(11) NOT NULL DEFAULT -1,
  `from_doc_id` int(11) NOT NULL DEFAULT -1,
  PRIMARY KEY (`payment_id`),
  UNIQUE KEY `uk_voucher_no` (`owner_id`,`voucher_no`),
  KEY `owner_id` (`owner_id`),
  KEY `idx_owner_date_supplier` (`owner_id`,`voucher_date`,`supplier_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `payment_terms` (
  `owner_id` int(11) NOT NULL,
  `row_id` int(11) NOT NULL AUTO_INCREMENT,
  `note` varchar(100) NOT NULL,
  PRIMARY KEY (`row_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `pi` (
  `piid` int(11) NOT NULL AUTO_INCREMENT,
  `buyer_id` int(11) NOT NULL DEFAULT -1,
  `created_by` int(11) NOT NULL DEFAULT -1,
  `created_datetime` datetime NOT NULL DEFAULT current_timestamp(),
  `description` varchar(1000) DEFAULT NULL,
  `discount_rate_for_whole` decimal(10,2) NOT NULL DEFAULT 100.00,
  `deposit_deduction` decimal(22,6) NOT NULL DEFAULT 0.000000,
  `is_return` tinyint(4) NOT NULL DEFAULT 0,
  `is_valid` tinyint(4) NOT NULL DEFAULT 1,
  `modified_by` int(11) DEFAULT NULL,
  `modified_datetime` datetime DEFAULT NULL,
  `owner_id` int(11) NOT NULL,
  `poid` int(11) NOT NULL DEFAULT -1,
  `settlement_account_id` int(11) NOT NULL DEFAULT -1,
  `supplier_id` int(11) NOT NULL DEFAULT -1,
  `payment_terms_id` int(11) NOT NULL DEFAULT -1,
  `this_payment` decimal(22,6) NOT NULL DEFAULT 0.000000 COMMENT '本次付款',
  `amount_paid` decimal(22,6) NOT NULL DEFAULT 0.000000,
  `status_id` tinyint(4) NOT NULL DEFAULT 0,
  `currency_id_shipping` int(11) NOT NULL DEFAULT -1,
  `ex_rate_shipping` decimal(16,6) NOT NULL DEFAULT 1.000000,
  `total_freight` decimal(22,6) NOT NULL DEFAULT 0.000000,
  `paid_freight` decimal(22,6) NOT NULL DEFAULT 0.000000,
  `total` decimal(22,6) NOT NULL DEFAULT 0.000000,
  `total_amount` decimal(22,6) NOT NULL DEFAULT 0.000000,
  `total_amount_after_discount` decimal(22,6) NOT NULL DEFAULT 0.000000,
  `total_qty` decimal(16,6) NOT NULL DEFAULT 0.000000,
  `currency_id` int(11) NOT NULL DEFAULT -1,
  `ex_rate` decimal(16,6) NOT NULL DEFAULT 1.000000,
  `subtotal` decimal(22,6) NOT NULL DEFAULT 0.000000,
  `tax` decimal(22,6) NOT NULL DEFAULT 0.000000,
  `voucher_no` varchar(30) NOT NULL,
  `voucher_date` datetime DEFAULT NULL,
  `custom_field1` varchar(100) DEFAULT NULL,
  `custom_field2` varchar(100) DEFAULT NULL,
  `custom_field3` varchar(100) DEFAULT NULL,
  `custom_field4` varchar(100) DEFAULT NULL,
  `custom_field5` varchar(100) DEFAULT NULL,
  `is_tax_inclusive` tinyint(4) NOT NULL DEFAULT -1,
  PRIMARY KEY (`piid`),
  UNIQUE KEY `uk_voucher_no` (`owner_id`,`voucher_no`),
  KEY `owner_id` (`owner_id`),
  KEY `idx_owner_date` (`owner_id`,`voucher_date`),
  KEY `idx_owner_supplier` (`owner_id`,`supplier_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `po` (
  `poid` int(11) NOT NULL AUTO_INCREMENT,
  `is_return` tinyint(4) NOT NULL DEFAULT 0,
  `is_from_so` tinyint(4) NOT NULL DEFAULT 0,
  `approved_by` int(11) NOT NULL DEFAULT -1,
  `buyer_id` int(11) NOT NULL DEFAULT -1,
  `created_by` int(11) NOT NULL DEFAULT -1,
  `created_datetime` datetime NOT NULL DEFAULT current_timestamp(),
  `deposit` decimal(22,6) NOT NULL DEFAULT 0.000000,
  `description` varchar(1000) DEFAULT NULL,
  `discount_rate_for_whole` decimal(10,2) NOT NULL DEFAULT 100.00,
  `modified_by` int(11) DEFAULT NULL,
  `modified_datetime` datetime DEFAULT NULL,
  `owner_id` int(11) NOT NULL,
  `settlement_account_id` int(11) NOT NULL DEFAULT -1,
  `ship_date` datetime DEFAULT NULL,
  `status_id` int(11) NOT NULL DEFAULT 0,
  `currency_id` int(11) NOT NULL DEFAULT -1,
  `ex_rate` decimal(16,6) NOT NULL DEFAULT 1.000000,
  `subtotal` decimal(22,6) NOT NULL DEFAULT 0.000000,
  `tax` decimal(22,6) NOT NULL DEFAULT 0.000000,
  `supplier_id` int(11) NOT NULL DEFAULT -1,
  `payment_terms_id` int(11) NOT NULL DEFAULT -1,
  `total_amount` decimal(22,6) NOT NULL DEFAULT 0.000000,
  `total_amount_after_discount` decimal(22,6) NOT NULL DEFAULT 0.000000,
  `total_qty` decimal(16,6) NOT NULL DEFAULT 0.000000,
  `total_rec_qty` decimal(16,6) NOT NULL DEFAULT 0.000000,
  `voucher_date` date DEFAULT NULL,
  `voucher_no` varchar(30) NOT NULL,
  `custom_field1` varchar(100) DEFAULT NULL,
  `custom_field2` varchar(100) DEFAULT NULL,
  `custom_field3` varchar(100) DEFAULT NULL,
  `custom_field4` varchar(100) DEFAULT NULL,
  `custom_field5` varchar(100) DEFAULT NULL,
  `is_tax_inclusive` tinyint(4) NOT NULL DEFAULT -1,
  PRIMARY KEY (`poid`),
  UNIQUE KEY `uk_voucher_no` (`owner_id`,`voucher_no`),
  KEY `owner_id` (`owner_id`),
  KEY `idx_owner_date` (`owner_id`,`voucher_date`),
  KEY `idx_owner_supplier` (`owner_id`,`supplier_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `po_detail` (
  `row_id` int(11) NOT NULL AUTO_INCREMENT,
  `amount` decimal(22,6) NOT NULL COMMENT '金额',
  `tax_rate` decimal(10,4) NOT NULL DEFAULT 0.0000,
  `taxed_price` decimal(22,6) NOT NULL DEFAULT 0.000000,
  `taxed_amount` decimal(22,6) NOT NULL DEFAULT 0.000000,
  `tax` decimal(22,6) NOT NULL DEFAULT 0.000000,
  `goods_id` int(11) NOT NULL DEFAULT -1,
  `owner_id` int(11) NOT NULL,
  `poid` int(11) NOT NULL DEFAULT -1,
  `qty` decimal(16,6) NOT NULL DEFAULT 0.000000,
  `rec_qty` decimal(16,6) NOT NULL DEFAULT 0.000000,
  `currency_id` int(11) NOT NULL DEFAULT -1,
  `ex_rate` decimal(16,6) NOT NULL DEFAULT 1.000000,
  `remark` varchar(1000) DEFAULT NULL,
  `height` decimal(16,6) DEFAULT NULL,
  `width` decimal(16,6) DEFAULT NULL,
  `length` decimal(16,6) DEFAULT NULL,
  `unit_id` int(11) NOT NULL DEFAULT -1,
  `unit_price` decimal(16,6) NOT NULL DEFAULT 0.000000,
  `warehouse_id` int(11) NOT NULL DEFAULT -1,
  `row_id_of_so_detail` int(11) NOT NULL DEFAULT -1,
  `is_small_unit` tinyint(4) NOT NULL DEFAULT 1,
  `qty_small_unit` decimal(16,6) NOT NULL DEFAULT 0.000000,
  `rec_qty_small_unit` decimal(16,6) NOT NULL DEFAULT 0.000000,
  `sort_id` int(11) NOT NULL DEFAULT 0,
  PRIMARY KEY (`row_id`),
  KEY `owner_id` (`owner_id`),
  KEY `poid` (`poid`),
  KEY `goods_id` (`goods_id`),
  KEY `idx_owner_poid` (`owner_id`,`poid`),
  KEY `idx_owner_goods_so` (`owner_id`,`goods_id`,`row_id_of_so_detail`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `po_detail_merge` (
  `row_id` int(11) NOT NULL AUTO_INCREMENT,
  `poid` int(11) NOT NULL,
  `owner_id` int(11) NOT NULL,
  `warehouse_id` int(11) NOT NULL,
  `goods_id` int(11) NOT NULL,
  `unit_id` int(11) NOT NULL COMMENT '单位',
  `qty` decimal(16,6) NOT NULL DEFAULT 0.000000 COMMENT '订单数量',
  `rec_qty` decimal(16,6) NOT NULL DEFAULT 0.000000 COMMENT '收货数量',
  `currency_id` int(11) NOT NULL DEFAULT -1,
  `ex_rate` decimal(16,6) NOT NULL DEFAULT 1.000000,
  `unit_price` decimal(16,6) NOT NULL COMMENT '单价',
  `amount` decimal(22,6) NOT NULL COMMENT '金额',
  `tax_rate` decimal(10,4) NOT NULL DEFAULT 0.0000,
  `taxed_price` decimal(22,6) NOT NULL DEFAULT 0.000000,
  `taxed_amount` decimal(22,6) NOT NULL DEFAULT 0.000000,
  `tax` decimal(22,6) NOT NULL DEFAULT 0.000000,
  `remark` varchar(1000) DEFAULT NULL,
  `height` decimal(16,6) DEFAULT NULL,
  `width` decimal(16,6) DEFAULT NULL,
  `length` decimal(16,6) DEFAULT NULL,
  `is_small_unit` tinyint(4) NOT NULL DEFAULT 1,
  `qty_small_unit` decimal(16,6) NOT NULL DEFAULT 0.000000,
  `rec_qty_small_unit` decimal(16,6) NOT NULL DEFAULT 0.000000,
  `sort_id` int(11) NOT NULL DEFAULT 0,
  PRIMARY KEY (`row_id`),
  KEY `owner_id` (`owner_id`),
  KEY `goods_id` (`goods_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `po_status` (
  `status_id` int(11) NOT NULL DEFAULT 0,
  `status_name` varchar(100) DEFAULT NULL
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `receipt` (
  `receipt_id` int(11) NOT NULL AUTO_INCREMENT,
  `account_period` date DEFAULT NULL,
  `created_by` int(11) NOT NULL DEFAULT -1,
  `created_datetime` datetime NOT NULL DEFAULT current_timestamp(),
  `customer_id` int(11) NOT NULL DEFAULT -1,
  `description` varchar(1000) DEFAULT NULL,
  `currency_id` int(11) NOT NULL DEFAULT -1,
  `ex_rate` decimal(16,6) NOT NULL DEFAULT 1.000000,
  `modified_by` int(11) DEFAULT NULL,
  `modified_datetime` datetime DEFAULT NULL,
  `owner_id` int(11) NOT NULL,
  `payee_id` int(11) NOT NULL DEFAULT -1,
  `total_amount` decimal(22,6) NOT NULL DEFAULT 0.000000,
  `payment_mode_id` int(11) NOT NULL DEFAULT -1,
  `from_doc_type` int(11) NOT NULL DEFAULT -1,
  `from_doc_id` int(11) NOT NULL DEFAULT -1,
  `voucher_date` datetime NOT NULL,
  `voucher_no` varchar(30) NOT NULL,
  `row_id_money_io` int(11) NOT NULL DEFAULT -1,
  PRIMARY KEY (`receipt_id`),
  UNIQUE KEY `uk_voucher_no` (`owner_id`,`voucher_no`),
  KEY `owner_id` (`owner_id`),
  KEY `idx_owner_date_customer` (`owner_id`,`voucher_date`,`customer_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `receive_payement_vs_invoice` (
  `row_id` int(11) NOT NULL AUTO_INCREMENT,
  `owner_id` int(11) NOT NULL,
  `entity_id` int(11) NOT NULL DEFAULT 0,
  `rpid` int(30) NOT NULL,
  `from_doc_type_id` int(11) NOT NULL DEFAULT -1,
  `sbid` int(11) NOT NULL DEFAULT -1,
  `currency_id` int(11) NOT NULL DEFAULT -1,
  `ex_rate` decimal(16,6) NOT NULL DEFAULT 1.000000,
  `payment` decimal(22,6) NOT NULL DEFAULT 0.000000,
  `soid` int(11) NOT NULL DEFAULT -1,
  `created_by` int(11) DEFAULT NULL,
  `created_datetime` datetime NOT NULL DEFAULT current_timestamp(),
  `modified_by` int(11) DEFAULT NULL,
  `modified_datetime` datetime DEFAULT NULL,
  PRIMARY KEY (`row_id`),
  KEY `owner_id` (`owner_id`),
  KEY `rpid` (`rpid`),
  KEY `from_doc_type_id` (`from_doc_type_id`),
  KEY `sbid` (`sbid`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `role` (
  `role_id` int(11) NOT NULL AUTO_INCREMENT,
  `created_datetime` datetime NOT NULL DEFAULT current_timestamp(),
  `customer_export` tinyint(4) NOT NULL DEFAULT 0,
  `enabled_base_data_m` tinyint(4) NOT NULL DEFAULT 0,
  `enabled_settings_m` tinyint(4) NOT NULL DEFAULT 0,
  `role_name` varchar(100) NOT NULL,
  `goods_export` tinyint(4) NOT NULL DEFAULT 0,
  `owner_id` int(11) NOT NULL,
  `supplier_export` tinyint(4) NOT NULL DEFAULT 0,
  `description` varchar(255) DEFAULT NULL,
  `customer_add` tinyint(4) NOT NULL DEFAULT 0,
  `customer_delete` tinyint(4) NOT NULL DEFAULT 0,
  `customer_edit` tinyint(4) NOT NULL DEFAULT 0,
  `customer_import` tinyint(4) NOT NULL DEFAULT 0,
  `customer_statement_export` tinyint(4) NOT NULL DEFAULT 0,
  `supplier_due_export` tinyint(4) NOT NULL DEFAULT 0,
  `supplier_due_view` tinyint(4) NOT NULL DEFAULT 0,
  `customer_due_export` tinyint(4) NOT NULL DEFAULT 0,
  `customer_due_view` tinyint(4) NOT NULL DEFAULT 0,
  `customer_statement_view` tinyint(4) NOT NULL DEFAULT 0,
  `customer_view` tinyint(4) NOT NULL DEFAULT 0,
  `edit_other_voucher` tinyint(4) NOT NULL DEFAULT 0,
  `enabled_fund_m` tinyint(4) NOT NULL DEFAULT 0,
  `enabled_inventory_m` tinyint(4) NOT NULL DEFAULT 0,
  `enabled_purchase_m` tinyint(4) NOT NULL DEFAULT 0,
  `enabled_sales_m` tinyint(4) NOT NULL DEFAULT 0,
  `expense_add` tinyint(4) NOT NULL DEFAULT 0,
  `expense_category_add` tinyint(4) NOT NULL DEFAULT 0,
  `expense_category_delete` tinyint(4) NOT NULL DEFAULT 0,
  `expense_category_edit` tinyint(4) NOT NULL DEFAULT 0,
  `expense_category_view` tinyint(4) NOT NULL DEFAULT 0,
  `expense_delete` tinyint(4) NOT NULL DEFAULT 0,
  `expense_edit` tinyint(4) NOT NULL DEFAULT 0,
  `expense_view` tinyint(4) NOT NULL DEFAULT 0,
  `goods_add` tinyint(4) NOT NULL DEFAULT 0,
  `goods_category_add` tinyint(4) NOT NULL DEFAULT 0,
  `goods_category_delete` tinyint(4) NOT NULL DEFAULT 0,
  `goods_category_edit` tinyint(4) NOT NULL DEFAULT 0,
  `goods_category_view` tinyint(4) NOT NULL DEFAULT 0,
  `goods_delete` tinyint(4) NOT NULL DEFAULT 0,
  `goods_edit` tinyint(4) NOT NULL DEFAULT 0,
  `goods_import` tinyint(4) NOT NULL DEFAULT 0,
  `goods_modify_in_batch_when_import` tinyint(4) NOT NULL DEFAULT 0,
  `goods_view` tinyint(4) NOT NULL DEFAULT 0,
  `income_add` tinyint(4) NOT NULL DEFAULT 0,
  `income_category_add` tinyint(4) NOT NULL DEFAULT 0,
  `income_category_delete` tinyint(4) NOT NULL DEFAULT 0,
  `income_category_edit` tinyint(4) NOT NULL DEFAULT 0,
  `income_category_view` tinyint(4) NOT NULL DEFAULT 0,
  `income_delete` tinyint(4) NOT NULL DEFAULT 0,
  `income_edit` tinyint(4) NOT NULL DEFAULT 0,
  `income_view` tinyint(4) NOT NULL DEFAULT 0,
  `payment_add` tinyint(4) NOT NULL DEFAULT 0,
  `payment_delete` tinyint(4) NOT NULL DEFAULT 0,
  `payment_edit` tinyint(4) NOT NULL DEFAULT 0,
  `payment_print` tinyint(4) NOT NULL DEFAULT 0,
  `payment_view` tinyint(4) NOT NULL DEFAULT 0,
  `pi_add` tinyint(4) NOT NULL DEFAULT 0,
  `pi_delete` tinyint(4) NOT NULL DEFAULT 0,
  `pi_edit` tinyint(4) NOT NULL DEFAULT 0,
  `pi_print` tinyint(4) NOT NULL DEFAULT 0,
  `purchase_details_view` tinyint(4) NOT NULL DEFAULT 0,
  `purchase_details_export` tinyint(4) NOT NULL DEFAULT 1,
  `pi_view` tinyint(4) NOT NULL DEFAULT 0,
  `po_add` tinyint(4) NOT NULL DEFAULT 0,
  `po_delete` tinyint(4) NOT NULL DEFAULT 0,
  `po_edit` tinyint(4) NOT NULL DEFAULT 0,
  `po_print` tinyint(4) NOT NULL DEFAULT 0,
  `po_view` tinyint(4) NOT NULL DEFAULT 0,
  `print_template_edit` tinyint(4) NOT NULL DEFAULT 0,
  `receipt_add` tinyint(4) NOT NULL DEFAULT 0,
  `receipt_delete` tinyint(4) NOT NULL DEFAULT 0,
  `receipt_edit` tinyint(4) NOT NULL DEFAULT 0,
  `receipt_print` tinyint(4) NOT NULL DEFAULT 0,
  `receipt_view` tinyint(4) NOT NULL DEFAULT 0,
  `sb_add` tinyint(4) NOT NULL DEFAULT 0,
  `sb_delete` tinyint(4) NOT NULL DEFAULT 0,
  `sb_edit` tinyint(4) NOT NULL DEFAULT 0,
  `sb_print` tinyint(4) NOT NULL DEFAULT 0,
  `sb_list_export` tinyint(4) NOT NULL DEFAULT 1,
  `sb_view` tinyint(4) NOT NULL DEFAULT 0,
  `so_add` tinyint(4) NOT NULL DEFAULT 0,
  `so_delete` tinyint(4) NOT NULL DEFAULT 0,
  `so_edit` tinyint(4) NOT NULL DEFAULT 0,
  `so_print` tinyint(4) NOT NULL DEFAULT 0,
  `so_view` tinyint(4) NOT NULL DEFAULT 0,
  `spec_add` tinyint(4) NOT NULL DEFAULT 0,
  `spec_delete` tinyint(4) NOT NULL DEFAULT 0,
  `spec_edit` tinyint(4) NOT NULL DEFAULT 0,
  `spec_view` tinyint(4) NOT NULL DEFAULT 0,
  `stock_count_add` tinyint(4) NOT NULL DEFAULT 0,
  `stock_count_delete` tinyint(4) NOT NULL DEFAULT 0,
  `stock_count_edit` tinyint(4) NOT NULL DEFAULT 0,
  `stock_count_export` tinyint(4) NOT NULL DEFAULT 0,
  `stock_statistics_view` tinyint(4) NOT NULL DEFAULT 1,
  `stock_statistics_export` tinyint(4) NOT NULL DEFAULT 1,
  `stock_count_import` tinyint(4) NOT NULL DEFAULT 0,
  `stock_count_view` tinyint(4) NOT NULL DEFAULT 0,
  `stock_transfer_add` tinyint(4) NOT NULL DEFAULT 0,
  `stock_transfer_delete` tinyint(4) NOT NULL DEFAULT 0,
  `stock_transfer_edit` tinyint(4) NOT NULL DEFAULT 0,
  `stock_transfer_print` tinyint(4) NOT NULL DEFAULT 0,
  `stock_transfer_view` tinyint(4) NOT NULL DEFAULT 0,
  `supplier_add` tinyint(4) NOT NULL DEFAULT 0,
  `supplier_delete` tinyint(4) NOT NULL DEFAULT 0,
  `supplier_edit` tinyint(4) NOT NULL DEFAULT 0,
  `supplier_import` tinyint(4) NOT NULL DEFAULT 0,
  `supplier_statement_export` tinyint(4) NOT NULL DEFAULT 0,
  `supplier_statement_view` tinyint(4) NOT NULL DEFAULT 0,
  `supplier_view` tinyint(4) NOT NULL DEFAULT 0,
  `sys_para_edit` tinyint(4) NOT NULL DEFAULT 0,
  `sys_para_view` tinyint(4) NOT NULL DEFAULT 0,
  `user_add` tinyint(4) NOT NULL DEFAULT 0,
  `user_delete` tinyint(4) NOT NULL DEFAULT 0,
  `user_edit` tinyint(4) NOT NULL DEFAULT 0,
  `user_view` tinyint(4) NOT NULL DEFAULT 0,
  `view_cost` tinyint(4) NOT NULL DEFAULT 0,
  `view_profit` tinyint(4) NOT NULL DEFAULT 0,
  `warehouse_add` tinyint(4) NOT NULL DEFAULT 0,
  `warehouse_delete` tinyint(4) NOT NULL DEFAULT 0,
  `warehouse_edit` tinyint(4) NOT NULL DEFAULT 0,
  `warehouse_view` tinyint(4) NOT NULL DEFAULT 0,
  `internal_stockin_view` tinyint(4) NOT NULL DEFAULT 1,
  `internal_stockin_add` tinyint(4) NOT NULL DEFAULT 1,
  `internal_stockin_edit` tinyint(4) NOT NULL DEFAULT 0,
  `internal_stockin_delete` tinyint(4) NOT NULL DEFAULT 0,
  `internal_stockin_print` tinyint(4) NOT NULL DEFAULT 1,
  `internal_stockout_view` tinyint(4) NOT NULL DEFAULT 1,
  `internal_stockout_add` tinyint(4) NOT NULL DEFAULT 1,
  `internal_stockout_edit` tinyint(4) NOT NULL DEFAULT 0,
  `internal_stockout_delete` tinyint(4) NOT NULL DEFAULT 0,
  `internal_stockout_print` tinyint(4) NOT NULL DEFAULT 1,
  `company_info_view` tinyint(4) NOT NULL DEFAULT 1,
  `company_info_edit` tinyint(4) NOT NULL DEFAULT 0,
  `voucher_start_letters_view` tinyint(4) NOT NULL DEFAULT 1,
  `voucher_start_letters_edit` tinyint(4) NOT NULL DEFAULT 0,
  `sales_statistics_by_goods_view` tinyint(4) NOT NULL DEFAULT 0,
  `sales_statistics_by_goods_export` tinyint(4) NOT NULL DEFAULT 0,
  `sales_performance_view` tinyint(4) NOT NULL DEFAULT 0,
  `sales_performance_export` tinyint(4) NOT NULL DEFAULT 0,
  `running_account_view` tinyint(4) NOT NULL DEFAULT 0,
  `running_account_export` tinyint(4) NOT NULL DEFAULT 0,
  `purchase_adviser_view` tinyint(4) NOT NULL DEFAULT 1,
  `purchase_adviser_edit` tinyint(4) NOT NULL DEFAULT 0,
  `sq_view` tinyint(4) NOT NULL DEFAULT 1,
  `sq_add` tinyint(4) NOT NULL DEFAULT 1,
  `sq_edit` tinyint(4) NOT NULL DEFAULT 1,
  `sq_delete` tinyint(4) NOT NULL DEFAULT 0,
  `sq_print` tinyint(4) NOT NULL DEFAULT 1,
  `sq_list_export` tinyint(4) NOT NULL DEFAULT 1,
  `ep_view` int(11) NOT NULL DEFAULT 1,
  `ep_edit` int(11) NOT NULL DEFAULT 0,
  `ep_delete` int(11) NOT NULL DEFAULT 0,
  `ep_export` int(11) NOT NULL DEFAULT 0,
  `sa_view` tinyint(4) NOT NULL DEFAULT 1,
  `sa_add` tinyint(4) NOT NULL DEFAULT 0,
  `sa_edit` tinyint(4) NOT NULL DEFAULT 0,
  `sa_delete` tinyint(4) NOT NULL DEFAULT 0,
  `stock_in_out_summary_report_view` tinyint(4) NOT NULL DEFAULT 1,
  `stock_in_out_summary_report_export` tinyint(4) NOT NULL DEFAULT 1,
  `batch_no_list_view` tinyint(4) NOT NULL DEFAULT 1,
  `batch_no_list_export` tinyint(4) NOT NULL DEFAULT 1,
  `employee_view` tinyint(4) NOT NULL DEFAULT 1,
  `employee_add` tinyint(4) NOT NULL DEFAULT 0,
  `employee_edit` tinyint(4) NOT NULL DEFAULT 0,
  `employee_delete` tinyint(4) NOT NULL DEFAULT 0,
  `route_view` tinyint(3) unsigned NOT NULL DEFAULT 1,
  `route_add` tinyint(3) unsigned NOT NULL DEFAULT 0,
  `route_edit` tinyint(3) unsigned NOT NULL DEFAULT 0,
  `route_delete` tinyint(3) unsigned NOT NULL DEFAULT 0,
  `picking_view` tinyint(3) unsigned NOT NULL DEFAULT 1,
  `picking_print` tinyint(3) unsigned NOT NULL DEFAULT 1,
  `receive_money_in_batch` tinyint(4) NOT NULL DEFAULT 1,
  `allow_below_limit_price_sales` tinyint(4) NOT NULL DEFAULT 0,
  `payment_terms_view` tinyint(4) NOT NULL DEFAULT 1,
  `payment_terms_add` tinyint(4) NOT NULL DEFAULT 0,
  `payment_terms_edit` tinyint(4) NOT NULL DEFAULT 0,
  `payment_terms_delete` tinyint(4) NOT NULL DEFAULT 0,
  `unit_view` tinyint(4) NOT NULL DEFAULT 1,
  `unit_add` tinyint(4) NOT NULL DEFAULT 1,
  `unit_edit` tinyint(4) NOT NULL DEFAULT 0,
  `unit_delete` tinyint(4) NOT NULL DEFAULT 0,
  `ex_rate_edit` tinyint(4) NOT NULL DEFAULT 1,
  `currency_view` tinyint(4) NOT NULL DEFAULT 1,
  `currency_add` tinyint(4) NOT NULL DEFAULT 0,
  `currency_edit` tinyint(4) NOT NULL DEFAULT 0,
  `currency_delete` tinyint(4) NOT NULL DEFAULT 0,
  `sales_details_view` tinyint(4) NOT NULL DEFAULT 1,
  `sales_details_export` tinyint(4) NOT NULL DEFAULT 1,
  `can_recalculate_cost` tinyint(4) NOT NULL DEFAULT 0,
  `so_follow_up_view` tinyint(4) NOT NULL DEFAULT 1,
  `so_follow_up_export` tinyint(4) NOT NULL DEFAULT 1,
  `edit_sales_prices` tinyint(4) NOT NULL DEFAULT 1,
  `so_summary_view` tinyint(4) NOT NULL DEFAULT 1,
  `sq_summary_view` tinyint(4) NOT NULL DEFAULT 1,
  `sb_summary_view` tinyint(4) NOT NULL DEFAULT 1,
  `delivery_methods_view` tinyint(4) NOT NULL DEFAULT 1,
  `delivery_methods_add` tinyint(4) NOT NULL DEFAULT 1,
  `delivery_methods_edit` tinyint(4) NOT NULL DEFAULT 0,
  `delivery_methods_delete` tinyint(4) NOT NULL DEFAULT 0,
  `delivery_status_view` tinyint(4) NOT NULL DEFAULT 1,
  `delivery_status_add` tinyint(4) NOT NULL DEFAULT 0,
  `delivery_status_edit` tinyint(4) NOT NULL DEFAULT 0,
  `delivery_status_delete` tinyint(4) NOT NULL DEFAULT 0,
  `barcode_auto_gen` tinyint(4) NOT NULL DEFAULT 1,
  `barcode_print` tinyint(4) NOT NULL DEFAULT 1,
  `goods_modify_in_batch` tinyint(4) NOT NULL DEFAULT 1,
  `so_list_export` tinyint(4) NOT NULL DEFAULT 1,
  `internal_stock_in_out_details_view` tinyint(4) NOT NULL DEFAULT 1,
  `internal_stock_in_out_details_export` tinyint(4) NOT NULL DEFAULT 1,
  `dept_view` tinyint(4) NOT NULL DEFAULT 1,
  `dept_add` tinyint(4) NOT NULL DEFAULT 1,
  `dept_edit` tinyint(4) NOT NULL DEFAULT 1,
  `dept_delete` tinyint(4) NOT NULL DEFAULT 1,
  `view_min_price` tinyint(4) NOT NULL DEFAULT 0,
  PRIMARY KEY (`role_id`),
  KEY `owner_id` (`owner_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `route` (
  `owner_id` int(11) NOT NULL DEFAULT -1,
  `row_id` int(11) NOT NULL AUTO_INCREMENT,
  `note` varchar(100) NOT NULL,
  PRIMARY KEY (`row_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `rows_each_page` (
  `id` int(11) NOT NULL AUTO_INCREMENT,
  `rows` int(11) NOT NULL DEFAULT 0,
  `owner_id` int(11) NOT NULL,
  `rows_of_show` int(10) unsigned DEFAULT 20,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `sb` (
  `sbid` int(11) NOT NULL AUTO_INCREMENT,
  `approved_by` int(11) NOT NULL DEFAULT -1,
  `created_by` int(11) NOT NULL DEFAULT -1,
  `created_datetime` datetime NOT NULL DEFAULT current_timestamp(),
  `customer_address_id` int(11) NOT NULL DEFAULT -1,
  `customer_id` int(11) NOT NULL DEFAULT -1,
  `description` varchar(1000) DEFAULT NULL,
  `discount_rate_for_whole` decimal(10,2) NOT NULL DEFAULT 100.00,
  `deposit_deduction` decimal(22,6) NOT NULL DEFAULT 0.000000,
  `is_return` tinyint(4) NOT NULL DEFAULT 0,
  `is_valid` tinyint(4) NOT NULL DEFAULT 1,
  `modified_by` int(11) DEFAULT NULL,
  `modified_datetime` datetime DEFAULT NULL,
  `owner_id` int(11) NOT NULL,
  `sales_id` int(11) NOT NULL DEFAULT -1,
  `settlement_account_id` int(11) NOT NULL DEFAULT -1,
  `soid` int(11) NOT NULL DEFAULT -1,
  `is_from_multiple_so` tinyint(4) NOT NULL DEFAULT 0,
  `this_collection` decimal(22,6) NOT NULL DEFAULT 0.000000,
  `actual_paid` decimal(22,6) NOT NULL DEFAULT 0.000000,
  `small_change` decimal(22,6) NOT NULL DEFAULT 0.000000,
  `amount_received` decimal(22,6) NOT NULL DEFAULT 0.000000,
  `total_amount` decimal(22,6) NOT NULL DEFAULT 0.000000,
  `adjustment` decimal(22,6) NOT NULL DEFAULT 0.000000,
  `total_amount_after_discount` decimal(22,6) NOT NULL DEFAULT 0.000000,
  `total_qty` decimal(16,6) NOT NULL DEFAULT 0.000000,
  `currency_id` int(11) NOT NULL DEFAULT -1,
  `ex_rate` decimal(16,6) NOT NULL DEFAULT 1.000000,
  `subtotal` decimal(22,6) NOT NULL DEFAULT 0.000000,
  `taxed_subtotal` decimal(22,6) NOT NULL DEFAULT 0.000000,
  `tax_rate` decimal(10,4) NOT NULL DEFAULT 0.0000,
  `tax` decimal(22,6) NOT NULL DEFAULT 0.000000,
  `shipping` decimal(22,6) NOT NULL DEFAULT 0.000000,
  `other_fees` decimal(22,6) NOT NULL DEFAULT 0.000000,
  `voucher_no` varchar(30) NOT NULL,
  `invoice_no` varchar(30) DEFAULT NULL,
  `voucher_date` datetime DEFAULT NULL,
  `delivery_date` date DEFAULT NULL,
  `customer_po_no` varchar(30) DEFAULT NULL,
  `payment_tearms_id` int(11) NOT NULL DEFAULT -1,
  `customer_contact_id` int(11) NOT NULL DEFAULT -1,
  `delivery_way_id` int(11) NOT NULL DEFAULT -1,
  `status_id` tinyint(3) unsigned NOT NULL DEFAULT 0,
  `route_id` int(11) NOT NULL DEFAULT -1,
  `delivery_status_id` int(11) NOT NULL DEFAULT -1,
  `custom_field1` varchar(100) DEFAULT NULL,
  `custom_field2` varchar(100) DEFAULT NULL,
  `custom_field3` varchar(100) DEFAULT NULL,
  `custom_field4` varchar(100) DEFAULT NULL,
  `custom_field5` varchar(100) DEFAULT NULL,
  `is_tax_inclusive` tinyint(4) NOT NULL DEFAULT -1,
  PRIMARY KEY (`sbid`),
  UNIQUE KEY `uk_voucher_no` (`owner_id`,`voucher_no`),
  UNIQUE KEY `uk_invoice_no` (`owner_id`,`invoice_no`),
  KEY `owner_id` (`owner_id`),
  KEY `index_sb_owner_valid_date` (`owner_id`,`is_valid`,`voucher_date`,`sbid`),
  KEY `sales_id` (`sales_id`),
  KEY `created_by` (`created_by`),
  KEY `idx_owner_valid_date_customer` (`owner_id`,`is_valid`,`voucher_date`,`customer_id`),
  KEY `idx_owner_soid` (`owner_id`,`soid`),
  KEY `idx_owner_payment_tearms` (`owner_id`,`payment_tearms_id`),
  KEY `idx_owner_salesid` (`owner_id`,`sales_id`),
  KEY `idx_owner_customer` (`owner_id`,`customer_id`),
  KEY `idx_owner_delivery_status` (`owner_id`,`delivery_status_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `settlement_account` (
  `account_id` int(11) NOT NULL AUTO_INCREMENT,
  `is_reserved` tinyint(4) NOT NULL DEFAULT 0,
  `account_name` varchar(100) DEFAULT NULL,
  `is_valid` tinyint(4) NOT NULL DEFAULT 1,
  `owner_id` int(11) NOT NULL,
  PRIMARY KEY (`account_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `so` (
  `soid` int(11) NOT NULL AUTO_INCREMENT,
  `approved_by` int(11) NOT NULL DEFAULT -1,
  `created_by` int(11) NOT NULL DEFAULT -1,
  `created_datetime` datetime NOT NULL DEFAULT current_timestamp(),
  `customer_address_id` int(11) NOT NULL DEFAULT -1,
  `customer_contact_id` int(11) NOT NULL DEFAULT -1,
  `customer_id` int(11) NOT NULL DEFAULT -1,
  `deposit` decimal(22,6) NOT NULL DEFAULT 0.000000,
  `description` varchar(1000) DEFAULT NULL,
  `discount_rate_for_whole` decimal(10,2) DEFAULT 100.00,
  `modified_by` int(11) DEFAULT NULL,
  `modified_datetime` datetime DEFAULT NULL,
  `owner_id` int(11) NOT NULL,
  `sales_id` int(11) NOT NULL DEFAULT -1,
  `settlement_account_id` int(11) NOT NULL DEFAULT -1,
  `ship_date` datetime DEFAULT NULL,
  `status_id` int(11) NOT NULL DEFAULT 0,
  `total_amount` decimal(22,6) NOT NULL DEFAULT 0.000000,
  `adjustment` decimal(22,6) NOT NULL DEFAULT 0.000000,
  `total_amount_after_discount` decimal(22,6) NOT NULL DEFAULT 0.000000,
  `total_order_qty` decimal(16,6) NOT NULL DEFAULT 0.000000,
  `total_shiped_qty` decimal(16,6) NOT NULL DEFAULT 0.000000,
  `currency_id` int(11) NOT NULL DEFAULT -1,
  `ex_rate` decimal(16,6) NOT NULL DEFAULT 1.000000,
  `subtotal` decimal(22,6) NOT NULL DEFAULT 0.000000,
  `taxed_subtotal` decimal(22,6) NOT NULL DEFAULT 0.000000,
  `tax_rate` decimal(10,4) NOT NULL DEFAULT 0.0000,
  `tax` decimal(22,6) NOT NULL DEFAULT 0.000000,
  `shipping` decimal(22,6) NOT NULL DEFAULT 0.000000,
  `other_fees` decimal(22,6) NOT NULL DEFAULT 0.000000,
  `voucher_date` date DEFAULT NULL,
  `voucher_no` varchar(30) NOT NULL,
  `customer_po_no` varchar(30) DEFAULT NULL,
  `payment_tearms_id` int(11) NOT NULL DEFAULT -1,
  `sqid` int(11) NOT NULL DEFAULT -1,
  `delivery_way_id` int(11) NOT NULL DEFAULT -1,
  `custom_field1` varchar(100) DEFAULT NULL,
  `custom_field2` varchar(100) DEFAULT NULL,
  `custom_field3` varchar(100) DEFAULT NULL,
  `custom_field4` varchar(100) DEFAULT NULL,
  `custom_field5` varchar(100) DEFAULT NULL,
  `is_tax_inclusive` tinyint(4) NOT NULL DEFAULT -1,
  PRIMARY KEY (`soid`),
  UNIQUE KEY `uk_voucher_no` (`owner_id`,`voucher_no`),
  KEY `owner_id` (`owner_id`),
  KEY `idx_owner_date` (`owner_id`,`voucher_date`),
  KEY `idx_owner_customer` (`owner_id`,`customer_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `so_detail` (
  `row_id` int(11) NOT NULL AUTO_INCREMENT,
  `amount` decimal(22,6) NOT NULL DEFAULT 0.000000 COMMENT '金额',
  `taxed_amount` decimal(22,6) NOT NULL DEFAULT 0.000000,
  `discount_rate` decimal(16,6) NOT NULL DEFAULT 100.000000,
  `goods_id` int(11) NOT NULL DEFAULT -1,
  `order_qty` decimal(16,6) NOT NULL DEFAULT 0.000000,
  `purchased_qty` decimal(16,6) NOT NULL DEFAULT 0.000000,
  `use_inventory_qty` decimal(16,6) NOT NULL DEFAULT 0.000000,
  `owner_id` int(11) NOT NULL,
  `price_after_discount` decimal(16,6) NOT NULL DEFAULT 0.000000,
  `taxed_disc_price` decimal(16,6) NOT NULL DEFAULT 0.000000,
  `remark` varchar(1000) DEFAULT NULL,
  `height` decimal(16,6) DEFAULT NULL,
  `width` decimal(16,6) DEFAULT NULL,
  `length` decimal(16,6) DEFAULT NULL,
  `shipped_qty` decimal(16,6) NOT NULL DEFAULT 0.000000,
  `currency_id` int(11) NOT NULL DEFAULT -1,
  `ex_rate` decimal(16,6) NOT NULL DEFAULT 1.000000,
  `soid` int(11) NOT NULL DEFAULT -1,
  `unit_id` int(11) NOT NULL DEFAULT -1,
  `unit_price` decimal(16,6) NOT NULL DEFAULT 0.000000,
  `tax_rate` decimal(10,4) NOT NULL DEFAULT 0.0000,
  `tax` decimal(22,6) NOT NULL DEFAULT 0.000000,
  `taxed_price` decimal(22,6) NOT NULL DEFAULT 0.000000,
  `warehouse_id` int(11) NOT NULL DEFAULT -1,
  `ship_date` date DEFAULT NULL,
  `sort_id` int(11) NOT NULL DEFAULT 0,
  PRIMARY KEY (`row_id`),
  KEY `owner_id` (`owner_id`),
  KEY `idx_owner_soid` (`owner_id`,`soid`),
  KEY `idx_owner_goods` (`owner_id`,`goods_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `sq` (
  `sqid` int(11) NOT NULL AUTO_INCREMENT,
  `owner_id` int(11) NOT NULL,
  `entity_id` int(11) NOT NULL DEFAULT 0,
  `customer_id` int(11) NOT NULL,
  `customer_address_id` int(11) DEFAULT NULL,
  `customer_contact_id` int(11) NOT NULL DEFAULT -1,
  `payment_terms_id` int(11) NOT NULL DEFAULT -1,
  `delivery_way_id` int(11) NOT NULL DEFAULT -1,
  `included_tax` tinyint(4) NOT NULL DEFAULT 0,
  `tax_rate` decimal(10,4) NOT NULL DEFAULT 0.0000,
  `tax` decimal(22,6) NOT NULL DEFAULT 0.000000,
  `invoice_type` tinyint(4) NOT NULL DEFAULT -1,
  `sales_id` int(11) DEFAULT NULL,
  `voucher_no` varchar(30) NOT NULL,
  `voucher_date` date DEFAULT NULL,
  `description` varchar(1000) DEFAULT NULL,
  `total_qty` decimal(16,6) NOT NULL DEFAULT 0.000000,
  `currency_id` int(11) NOT NULL DEFAULT -1,
  `ex_rate` decimal(16,6) NOT NULL DEFAULT 1.000000,
  `subtotal` decimal(22,6) NOT NULL DEFAULT 0.000000,
  `taxed_subtotal` decimal(22,6) NOT NULL DEFAULT 0.000000,
  `shipping` decimal(22,6) NOT NULL DEFAULT 0.000000,
  `other_fees` decimal(22,6) NOT NULL DEFAULT 0.000000,
  `total_amount` decimal(22,6) NOT NULL DEFAULT 0.000000,
  `adjustment` decimal(22,6) NOT NULL DEFAULT 0.000000,
  `total_amount_after_discount` decimal(22,6) NOT NULL DEFAULT 0.000000,
  `discount_rate_for_whole` decimal(10,2) DEFAULT 100.00,
  `status_id` int(11) NOT NULL DEFAULT 0,
  `created_by` int(11) DEFAULT NULL,
  `created_datetime` datetime NOT NULL DEFAULT current_timestamp(),
  `modified_by` int(11) DEFAULT NULL,
  `modified_datetime` datetime DEFAULT NULL,
  `approved_by` int(11) DEFAULT NULL,
  `approved_datetime` datetime DEFAULT NULL,
  `custom_field1` varchar(100) DEFAULT NULL,
  `custom_field2` varchar(100) DEFAULT NULL,
  `custom_field3` varchar(100) DEFAULT NULL,
  `custom_field4` varchar(100) DEFAULT NULL,
  `custom_field5` varchar(100) DEFAULT NULL,
  `is_tax_inclusive` tinyint(4) NOT NULL DEFAULT -1,
  PRIMARY KEY (`sqid`),
  UNIQUE KEY `uk_voucher_no` (`owner_id`,`voucher_no`),
  KEY `owner_id` (`owner_id`),
  KEY `idx_owner_date` (`owner_id`,`voucher_date`),
  KEY `idx_owner_customer` (`owner_id`,`customer_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci COMMENT='报价单';

CREATE TABLE `sq_detail` (
  `row_id` int(11) NOT NULL AUTO_INCREMENT,
  `sqid` int(11) NOT NULL,
  `owner_id` int(11) NOT NULL,
  `goods_id` int(11) NOT NULL,
  `unit_id` int(11) NOT NULL,
  `qty` decimal(16,6) NOT NULL DEFAULT 0.000000,
  `currency_id` int(11) NOT NULL DEFAULT -1,
  `ex_rate` decimal(16,6) NOT NULL DEFAULT 1.000000,
  `unit_price` decimal(16,6) NOT NULL,
  `tax_rate` decimal(10,4) NOT NULL DEFAULT 0.0000,
  `tax` decimal(22,6) NOT NULL DEFAULT 0.000000,
  `taxed_price` decimal(22,6) NOT NULL DEFAULT 0.000000,
  `discount_rate` decimal(16,6) NOT NULL DEFAULT 100.000000,
  `price_after_discount` decimal(16,6) NOT NULL DEFAULT 0.000000,
  `taxed_disc_price` decimal(16,6) NOT NULL DEFAULT 0.000000,
  `amount` decimal(22,6) NOT NULL COMMENT '金额',
  `taxed_amount` decimal(22,6) NOT NULL DEFAULT 0.000000,
  `remark` varchar(1000) DEFAULT NULL,
  `height` decimal(16,6) DEFAULT NULL,
  `width` decimal(16,6) DEFAULT NULL,
  `length` decimal(16,6) DEFAULT NULL,
  `sort_id` int(11) NOT NULL DEFAULT 0,
  PRIMARY KEY (`row_id`),
  KEY `owner_id` (`owner_id`),
  KEY `idx_owner_sqid` (`owner_id`,`sqid`),
  KEY `idx_owner_goods` (`owner_id`,`goods_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci COMMENT='报价单详情';

CREATE TABLE `sq_status` (
  `owner_id` int(11) NOT NULL DEFAULT -1,
  `status_id` int(11) NOT NULL,
  `status_name` varchar(30) NOT NULL,
  `Color` varchar(10) NOT NULL,
  PRIMARY KEY (`status_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `status_def` (
  `status_id` int(11) NOT NULL DEFAULT 0,
  `status_name` varchar(100) DEFAULT NULL
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `stock_count` (
  `row_id` int(11) NOT NULL AUTO_INCREMENT,
  `owner_id` int(11) NOT NULL,
  `entity_id` int(11) NOT NULL DEFAULT 0,
  `warehouse_id` int(11) NOT NULL,
  `voucher_no` varchar(30) NOT NULL,
  `voucher_date` datetime NOT NULL,
  `description` varchar(1000) DEFAULT NULL,
  `total_inventory` decimal(16,6) NOT NULL DEFAULT 0.000000,
  `total_count` decimal(16,6) NOT NULL DEFAULT 0.000000,
  `total_qty` decimal(16,6) NOT NULL DEFAULT 0.000000,
  `total_amount` decimal(22,6) NOT NULL DEFAULT 0.000000,
  `created_by` int(11) NOT NULL,
  `created_datetime` datetime NOT NULL DEFAULT current_timestamp(),
  `modified_by` int(11) DEFAULT NULL,
  `modified_datetime` datetime DEFAULT NULL,
  PRIMARY KEY (`row_id`),
  UNIQUE KEY `uk_voucher_no` (`owner_id`,`voucher_no`),
  KEY `owner_id` (`owner_id`),
  KEY `idx_owner_date_warehouse` (`owner_id`,`voucher_date`,`warehouse_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci COMMENT='盘点单';

CREATE TABLE `stock_io` (
  `row_id` int(11) NOT NULL AUTO_INCREMENT,
  `lot_id` int(11) NOT NULL DEFAULT -1,
  `amount` decimal(22,6) NOT NULL DEFAULT 0.000000 COMMENT '金额',
  `taxed_amount` decimal(22,6) NOT NULL DEFAULT 0.000000,
  `created_datetime` datetime NOT NULL DEFAULT current_timestamp(),
  `discount_rate` decimal(16,6) NOT NULL DEFAULT 100.000000,
  `goods_id` int(11) NOT NULL DEFAULT -1,
  `is_small_unit` tinyint(4) NOT NULL DEFAULT 1,
  `currency_id` int(11) NOT NULL DEFAULT -1,
  `ex_rate` decimal(16,6) NOT NULL DEFAULT 1.000000,
  `is_valid` tinyint(4) NOT NULL DEFAULT 1,
  `owner_id` int(11) NOT NULL,
  `price_after_discount` decimal(16,6) NOT NULL DEFAULT 0.000000,
  `taxed_disc_price` decimal(16,6) NOT NULL DEFAULT 0.000000,
  `qty` decimal(16,6) NOT NULL DEFAULT 0.000000,
  `qty_inventory` decimal(16,6) NOT NULL DEFAULT 0.000000 COMMENT '系统库存',
  `qty_stock_count` decimal(16,6) NOT NULL DEFAULT 0.000000 COMMENT '盘点库存',
  `qty_small_unit` decimal(16,6) NOT NULL DEFAULT 0.000000,
  `remark` varchar(1000) DEFAULT NULL,
  `unit_id` int(11) NOT NULL DEFAULT -1,
  `unit_price` decimal(16,6) NOT NULL DEFAULT 0.000000,
  `tax_rate` decimal(10,4) NOT NULL DEFAULT 0.0000,
  `tax` decimal(22,6) NOT NULL DEFAULT 0.000000,
  `taxed_price` decimal(22,6) NOT NULL DEFAULT 0.000000,
  `voucher_date` datetime DEFAULT NULL COMMENT '单据日期',
  `voucher_id` int(11) NOT NULL DEFAULT -1,
  `voucher_type_id` int(11) NOT NULL DEFAULT -1,
  `warehouse_id` int(11) NOT NULL DEFAULT -1,
  `batch_id` int(11) NOT NULL DEFAULT -1,
  `pisition_id` int(11) NOT NULL DEFAULT -1,
  `unit_price_freight` decimal(16,6) NOT NULL DEFAULT 0.000000,
  `currency_id_shipping` int(11) NOT NULL DEFAULT -1,
  `ex_rate_shipping` decimal(16,6) NOT NULL DEFAULT 1.000000,
  `amount_freight` decimal(22,6) NOT NULL DEFAULT 0.000000,
  `shipping_company_id` int(11) NOT NULL DEFAULT -1,
  `tracking_no` varchar(50) DEFAULT NULL,
  `paid_freight` decimal(22,6) NOT NULL DEFAULT 0.000000,
  `sa_id_freight` int(11) NOT NULL DEFAULT -1,
  `soid` int(11) NOT NULL DEFAULT -1,
  `row_id_of_so_detail` int(11) NOT NULL DEFAULT -1,
  `poid` int(11) NOT NULL DEFAULT -1,
  `row_id_of_po_detail` int(11) NOT NULL DEFAULT -1,
  `avg_unit_cost_su` decimal(22,6) NOT NULL DEFAULT 0.000000,
  `need_update_purchase_avg_cost` tinyint(4) NOT NULL DEFAULT 1,
  `need_update_cost_after_now` tinyint(4) NOT NULL DEFAULT 1,
  `is_new` tinyint(4) NOT NULL DEFAULT 0,
  `is_updated_soid` tinyint(4) NOT NULL DEFAULT 0,
  `is_updated_poid` tinyint(4) NOT NULL DEFAULT 0,
  `sort_id` int(11) NOT NULL DEFAULT 0,
  PRIMARY KEY (`row_id`),
  KEY `owner_id` (`owner_id`),
  KEY `goods_id` (`goods_id`),
  KEY `voucher_date` (`voucher_date`),
  KEY `created_datetime` (`created_datetime`),
  KEY `warehouse_id` (`warehouse_id`),
  KEY `voucher_type_id` (`voucher_type_id`),
  KEY `voucher_id` (`voucher_id`),
  KEY `soid` (`soid`),
  KEY `index_owner_warehouse_goods_date_cost` (`owner_id`,`warehouse_id`,`goods_id`,`voucher_date`,`avg_unit_cost_su`),
  KEY `index_soid_type_id` (`soid`,`voucher_type_id`,`voucher_id`),
  KEY `index_owner_type_date_wh` (`owner_id`,`voucher_type_id`,`voucher_date`,`warehouse_id`),
  KEY `idx_owner_type_voucher_date_soid` (`owner_id`,`voucher_type_id`,`voucher_id`,`voucher_date`,`soid`),
  KEY `idx_owner_warehouse_goods_date` (`owner_id`,`warehouse_id`,`goods_id`,`voucher_date`),
  KEY `idx_owner_type_date_warehouse` (`owner_id`,`voucher_type_id`,`voucher_date`,`warehouse_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `supplier_category` (
  `category_id` int(11) NOT NULL AUTO_INCREMENT,
  `category_name` varchar(100) DEFAULT NULL,
  `owner_id` int(11) NOT NULL,
  PRIMARY KEY (`category_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `sys_para` (
  `default_show_recent_months_for_query` int(11) NOT NULL DEFAULT 0,
  `allow_negative_inventory` tinyint(4) NOT NULL DEFAULT 1,
  `amount_decimal_places` tinyint(4) NOT NULL DEFAULT 2,
  `tax_rate_decimal_places` tinyint(4) NOT NULL DEFAULT 2,
  `ex_rate_decimal_places` tinyint(4) NOT NULL DEFAULT 6,
  `conversation_rate_decimal_places` tinyint(4) NOT NULL DEFAULT 2,
  `default_full_payment_for_sales_bill` tinyint(4) NOT NULL DEFAULT 0,
  `enabled_double_units` tinyint(4) NOT NULL DEFAULT 0,
  `enabled_batch_no` tinyint(4) NOT NULL DEFAULT 0,
  `enabled_production_date` tinyint(4) NOT NULL DEFAULT 0,
  `enabled_expiration_date` tinyint(4) NOT NULL DEFAULT 0,
  `enabled_gs1_databar_expanded_composite` tinyint(4) NOT NULL DEFAULT 0,
  `displayed_year_length` tinyint(4) NOT NULL DEFAULT 4,
  `expiration_date_separator` varchar(1) NOT NULL DEFAULT '.',
  `show_day_of_expiration_date` tinyint(4) NOT NULL DEFAULT 0,
  `enabled_goods_udf1` tinyint(4) NOT NULL DEFAULT 0,
  `enabled_goods_udf2` tinyint(4) NOT NULL DEFAULT 0,
  `enabled_goods_udf3` tinyint(4) NOT NULL DEFAULT 0,
  `enabled_goods_udf4` tinyint(4) NOT NULL DEFAULT 0,
  `enabled_goods_udf5` tinyint(4) NOT NULL DEFAULT 0,
  `enabled_single_row_discount` tinyint(4) NOT NULL DEFAULT 0,
  `enabled_whole_discount` tinyint(4) NOT NULL DEFAULT 0,
  `goods_udf_name1` varchar(100) DEFAULT NULL,
  `goods_udf_name2` varchar(100) DEFAULT NULL,
  `goods_udf_name3` varchar(100) DEFAULT NULL,
  `goods_udf_name4` varchar(100) DEFAULT NULL,
  `goods_udf_name5` varchar(100) DEFAULT NULL,
  `owner_id` int(11) NOT NULL,
  `price_decimal_places` tinyint(4) NOT NULL DEFAULT 2,
  `qty_decimal_places` tinyint(4) NOT NULL DEFAULT 2,
  `unitcost_decimal_places` tinyint(4) NOT NULL DEFAULT 2,
  `so_separate_ship_date` tinyint(4) NOT NULL DEFAULT 0,
  `enabled_barcode` int(11) NOT NULL DEFAULT 0,
  `enabled_goods_location` int(11) NOT NULL DEFAULT 0,
  `enabled_multiple_spec` tinyint(4) NOT NULL DEFAULT 0,
  `enabled_freight` tinyint(4) NOT NULL DEFAULT 0,
  `enabled_invoice` tinyint(4) NOT NULL DEFAULT 0,
  `enabled_customer_po_no` tinyint(4) NOT NULL DEFAULT 0,
  `enabled_payment_terms` tinyint(4) NOT NULL DEFAULT 0,
  `auto_check_new_version_when_startup` tinyint(4) NOT NULL DEFAULT 1,
  `show_upgrade_btn_on_about` tinyint(4) NOT NULL DEFAULT 1,
  `print_sb_when_inv_enabled` tinyint(4) NOT NULL DEFAULT 0,
  `enabled_sales_tax` tinyint(4) NOT NULL DEFAULT 0,
  `enabled_sales_shipping` tinyint(4) NOT NULL DEFAULT 0,
  `enabled_whole_discount_purchase` tinyint(4) NOT NULL DEFAULT 1,
  `enabled_inventory_alert` tinyint(11) NOT NULL DEFAULT 0,
  `enabled_taxed_price` int(11) NOT NULL DEFAULT 0,
  `can_modify_tax_rate_when_billing` int(11) NOT NULL DEFAULT 1,
  `tax_rate` decimal(10,4) NOT NULL DEFAULT 0.0000,
  `enabled_picking` tinyint(4) NOT NULL DEFAULT 0,
  `enabled_delivery_way` tinyint(4) NOT NULL DEFAULT 1,
  `enabled_delivery_date_on_invoice` tinyint(4) NOT NULL DEFAULT 0,
  `is_sub_warehouse_alert` int(11) NOT NULL DEFAULT 1,
  `enabled_sales_limit_price` tinyint(4) NOT NULL DEFAULT 0,
  `enabled_multi_product_pic` tinyint(4) NOT NULL DEFAULT 0,
  `allow_new_row_when_select_same_item` tinyint(4) NOT NULL DEFAULT 1,
  `enabled_purchase_tax` tinyint(4) NOT NULL DEFAULT 1,
  `purchase_tax_rate` decimal(10,4) NOT NULL DEFAULT 0.0000,
  `enabled_purchased_by_so` tinyint(4) NOT NULL DEFAULT 0,
  `enabled_small_change` tinyint(4) NOT NULL DEFAULT 0,
  `enabled_prohibit_non_order_item` tinyint(4) NOT NULL DEFAULT 1,
  `enabled_multicurrency_purchase` tinyint(4) NOT NULL DEFAULT 0,
  `enabled_multicurrency_sales` tinyint(4) NOT NULL DEFAULT 0,
  `is_tax_inclusive_for_items_sales_price` tinyint(4) NOT NULL DEFAULT 0,
  `show_currency_symbol_for_print` tinyint(4) NOT NULL DEFAULT 1,
  `default_large_unit_sales` tinyint(4) NOT NULL DEFAULT 1,
  `default_large_unit_purchase` tinyint(4) NOT NULL DEFAULT 1,
  `default_large_unit_inventory` tinyint(4) NOT NULL DEFAULT 1,
  `enabled_brand` int(11) NOT NULL DEFAULT 1,
  `enabled_model` int(11) NOT NULL DEFAULT 1,
  `enabled_spec` int(11) NOT NULL DEFAULT 1,
  `enabled_other_fees_sales` int(11) NOT NULL DEFAULT 1,
  `print_dn` int(11) NOT NULL DEFAULT 1,
  `enabled_delivery_status` tinyint(4) NOT NULL DEFAULT 0,
  `allow_minus_qty_qtn` tinyint(4) NOT NULL DEFAULT 0,
  `allow_minus_qty_so` tinyint(4) NOT NULL DEFAULT 0,
  `allow_minus_qty_inv` tinyint(4) NOT NULL DEFAULT 1,
  `auto_update_pp` tinyint(4) NOT NULL DEFAULT 1,
  `auto_update_purchase_price` tinyint(4) NOT NULL DEFAULT 1,
  `enabled_qtn_custom_fields` tinyint(4) NOT NULL DEFAULT 0,
  `enabled_qtn_custom_field1` tinyint(4) NOT NULL DEFAULT 0,
  `enabled_qtn_custom_field2` tinyint(4) NOT NULL DEFAULT 0,
  `enabled_qtn_custom_field3` tinyint(4) NOT NULL DEFAULT 0,
  `enabled_qtn_custom_field4` tinyint(4) NOT NULL DEFAULT 0,
  `enabled_qtn_custom_field5` tinyint(4) NOT NULL DEFAULT 0,
  `qtn_custom_field_name1` varchar(30) DEFAULT NULL,
  `qtn_custom_field_name2` varchar(30) DEFAULT NULL,
  `qtn_custom_field_name3` varchar(30) DEFAULT NULL,
  `qtn_custom_field_name4` varchar(30) DEFAULT NULL,
  `qtn_custom_field_name5` varchar(30) DEFAULT NULL,
  `enabled_so_custom_fields` tinyint(4) NOT NULL DEFAULT 0,
  `enabled_so_custom_field1` tinyint(4) NOT NULL DEFAULT 0,
  `enabled_so_custom_field2` tinyint(4) NOT NULL DEFAULT 0,
  `enabled_so_custom_field3` tinyint(4) NOT NULL DEFAULT 0,
  `enabled_so_custom_field4` tinyint(4) NOT NULL DEFAULT 0,
  `enabled_so_custom_field5` tinyint(4) NOT NULL DEFAULT 0,
  `so_custom_field_name1` varchar(30) DEFAULT NULL,
  `so_custom_field_name2` varchar(30) DEFAULT NULL,
  `so_custom_field_name3` varchar(30) DEFAULT NULL,
  `so_custom_field_name4` varchar(30) DEFAULT NULL,
  `so_custom_field_name5` varchar(30) DEFAULT NULL,
  `enabled_sb_custom_fields` tinyint(4) NOT NULL DEFAULT 0,
  `enabled_sb_custom_field1` tinyint(4) NOT NULL DEFAULT 0,
  `enabled_sb_custom_field2` tinyint(4) NOT NULL DEFAULT 0,
  `enabled_sb_custom_field3` tinyint(4) NOT NULL DEFAULT 0,
  `enabled_sb_custom_field4` tinyint(4) NOT NULL DEFAULT 0,
  `enabled_sb_custom_field5` tinyint(4) NOT NULL DEFAULT 0,
  `sb_custom_field_name1` varchar(30) DEFAULT NULL,
  `sb_custom_field_name2` varchar(30) DEFAULT NULL,
  `sb_custom_field_name3` varchar(30) DEFAULT NULL,
  `sb_custom_field_name4` varchar(30) DEFAULT NULL,
  `sb_custom_field_name5` varchar(30) DEFAULT NULL,
  `enabled_po_custom_fields` tinyint(4) NOT NULL DEFAULT 0,
  `enabled_po_custom_field1` tinyint(4) NOT NULL DEFAULT 0,
  `enabled_po_custom_field2` tinyint(4) NOT NULL DEFAULT 0,
  `enabled_po_custom_field3` tinyint(4) NOT NULL DEFAULT 0,
  `enabled_po_custom_field4` tinyint(4) NOT NULL DEFAULT 0,
  `enabled_po_custom_field5` tinyint(4) NOT NULL DEFAULT 0,
  `po_custom_field_name1` varchar(30) DEFAULT NULL,
  `po_custom_field_name2` varchar(30) DEFAULT NULL,
  `po_custom_field_name3` varchar(30) DEFAULT NULL,
  `po_custom_field_name4` varchar(30) DEFAULT NULL,
  `po_custom_field_name5` varchar(30) DEFAULT NULL,
  `enabled_ri_custom_fields` tinyint(4) NOT NULL DEFAULT 0,
  `enabled_ri_custom_field1` tinyint(4) NOT NULL DEFAULT 0,
  `enabled_ri_custom_field2` tinyint(4) NOT NULL DEFAULT 0,
  `enabled_ri_custom_field3` tinyint(4) NOT NULL DEFAULT 0,
  `enabled_ri_custom_field4` tinyint(4) NOT NULL DEFAULT 0,
  `enabled_ri_custom_field5` tinyint(4) NOT NULL DEFAULT 0,
  `ri_custom_field_name1` varchar(30) DEFAULT NULL,
  `ri_custom_field_name2` varchar(30) DEFAULT NULL,
  `ri_custom_field_name3` varchar(30) DEFAULT NULL,
  `ri_custom_field_name4` varchar(30) DEFAULT NULL,
  `ri_custom_field_name5` varchar(30) DEFAULT NULL,
  `enabled_goods_details` tinyint(4) NOT NULL DEFAULT 1,
  `is_purchase_price_tax_inclusive` tinyint(4) NOT NULL DEFAULT 1,
  PRIMARY KEY (`owner_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `sys_para_print` (
  `row_id` int(11) NOT NULL AUTO_INCREMENT,
  `owner_id` int(11) NOT NULL,
  `msg_id` int(11) DEFAULT NULL,
  `remark` varchar(30) DEFAULT NULL,
  `allow_fix_rows` tinyint(4) DEFAULT 0,
  `is_fix_rows` tinyint(4) DEFAULT 0,
  `number_of_rows` int(11) DEFAULT 9,
  `is_insert_blank_rows` tinyint(4) DEFAULT 0,
  `is_autofit_row_height` tinyint(4) DEFAULT 1,
  `sort_id` int(11) NOT NULL DEFAULT 0,
  PRIMARY KEY (`row_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `unit` (
  `unit_id` int(11) NOT NULL AUTO_INCREMENT,
  `owner_id` int(11) NOT NULL,
  `unit_name` varchar(100) DEFAULT NULL,
  PRIMARY KEY (`unit_id`),
  KEY `owner_id` (`owner_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `user` (
  `user_id` int(11) NOT NULL AUTO_INCREMENT,
  `created_datetime` datetime NOT NULL DEFAULT current_timestamp(),
  `customer_export` tinyint(4) NOT NULL DEFAULT 0,
  `enabled_base_data_m` tinyint(4) NOT NULL DEFAULT 0,
  `enabled_settings_m` tinyint(4) NOT NULL DEFAULT 0,
  `forbid_login` tinyint(4) NOT NULL DEFAULT 0,
  `fullname` varchar(100) DEFAULT NULL,
  `goods_export` tinyint(4) NOT NULL DEFAULT 0,
  `is_admin` tinyint(4) NOT NULL DEFAULT 0,
  `mobile` varchar(100) DEFAULT NULL,
  `on_job` tinyint(4) NOT NULL DEFAULT 0,
  `owner_id` int(11) NOT NULL,
  `psw` varchar(60) DEFAULT NULL,
  `role_id` int(11) NOT NULL DEFAULT 0,
  `supplier_export` tinyint(4) NOT NULL DEFAULT 0,
  `username` varchar(254) NOT NULL,
  `customer_add` tinyint(4) NOT NULL DEFAULT 0,
  `customer_delete` tinyint(4) NOT NULL DEFAULT 0,
  `customer_edit` tinyint(4) NOT NULL DEFAULT 0,
  `customer_import` tinyint(4) NOT NULL DEFAULT 0,
  `customer_statement_export` tinyint(4) NOT NULL DEFAULT 0,
  `supplier_due_export` tinyint(4) NOT NULL DEFAULT 0,
  `supplier_due_view` tinyint(4) NOT NULL DEFAULT 0,
  `customer_due_export` tinyint(4) NOT NULL DEFAULT 0,
  `customer_due_view` tinyint(4) NOT NULL DEFAULT 0,
  `customer_statement_view` tinyint(4) NOT NULL DEFAULT 0,
  `customer_view` tinyint(4) NOT NULL DEFAULT 0,
  `edit_other_voucher` tinyint(4) NOT NULL DEFAULT 0,
  `enabled_fund_m` tinyint(4) NOT NULL DEFAULT 0,
  `enabled_inventory_m` tinyint(4) NOT NULL DEFAULT 0,
  `enabled_purchase_m` tinyint(4) NOT NULL DEFAULT 0,
  `enabled_sales_m` tinyint(4) NOT NULL DEFAULT 0,
  `expense_add` tinyint(4) NOT NULL DEFAULT 0,
  `expense_category_add` tinyint(4) NOT NULL DEFAULT 0,
  `expense_category_delete` tinyint(4) NOT NULL DEFAULT 0,
  `expense_category_edit` tinyint(4) NOT NULL DEFAULT 0,
  `expense_category_view` tinyint(4) NOT NULL DEFAULT 0,
  `expense_delete` tinyint(4) NOT NULL DEFAULT 0,
  `expense_edit` tinyint(4) NOT NULL DEFAULT 0,
  `expense_view` tinyint(4) NOT NULL DEFAULT 0,
  `goods_add` tinyint(4) NOT NULL DEFAULT 0,
  `goods_category_add` tinyint(4) NOT NULL DEFAULT 0,
  `goods_category_delete` tinyint(4) NOT NULL DEFAULT 0,
  `goods_category_edit` tinyint(4) NOT NULL DEFAULT 0,
  `goods_category_view` tinyint(4) NOT NULL DEFAULT 0,
  `goods_delete` tinyint(4) NOT NULL DEFAULT 0,
  `goods_edit` tinyint(4) NOT NULL DEFAULT 0,
  `goods_import` tinyint(4) NOT NULL DEFAULT 0,
  `goods_modify_in_batch_when_import` tinyint(4) NOT NULL DEFAULT 0,
  `goods_view` tinyint(4) NOT NULL DEFAULT 0,
  `income_add` tinyint(4) NOT NULL DEFAULT 0,
  `income_category_add` tinyint(4) NOT NULL DEFAULT 0,
  `income_category_delete` tinyint(4) NOT NULL DEFAULT 0,
  `income_category_edit` tinyint(4) NOT NULL DEFAULT 0,
  `income_category_view` tinyint(4) NOT NULL DEFAULT 0,
  `income_delete` tinyint(4) NOT NULL DEFAULT 0,
  `income_edit` tinyint(4) NOT NULL DEFAULT 0,
  `income_view` tinyint(4) NOT NULL DEFAULT 0,
  `payment_add` tinyint(4) NOT NULL DEFAULT 0,
  `payment_delete` tinyint(4) NOT NULL DEFAULT 0,
  `payment_edit` tinyint(4) NOT NULL DEFAULT 0,
  `payment_print` tinyint(4) NOT NULL DEFAULT 0,
  `payment_view` tinyint(4) NOT NULL DEFAULT 0,
  `pi_add` tinyint(4) NOT NULL DEFAULT 0,
  `pi_delete` tinyint(4) NOT NULL DEFAULT 0,
  `pi_edit` tinyint(4) NOT NULL DEFAULT 0,
  `pi_print` tinyint(4) NOT NULL DEFAULT 0,
  `purchase_details_view` tinyint(4) NOT NULL DEFAULT 0,
  `purchase_details_export` tinyint(4) NOT NULL DEFAULT 1,
  `pi_view` tinyint(4) NOT NULL DEFAULT 0,
  `po_add` tinyint(4) NOT NULL DEFAULT 0,
  `po_delete` tinyint(4) NOT NULL DEFAULT 0,
  `po_edit` tinyint(4) NOT NULL DEFAULT 0,
  `po_print` tinyint(4) NOT NULL DEFAULT 0,
  `po_view` tinyint(4) NOT NULL DEFAULT 0,
  `print_template_edit` tinyint(4) NOT NULL DEFAULT 0,
  `receipt_add` tinyint(4) NOT NULL DEFAULT 0,
  `receipt_delete` tinyint(4) NOT NULL DEFAULT 0,
  `receipt_edit` tinyint(4) NOT NULL DEFAULT 0,
  `receipt_print` tinyint(4) NOT NULL DEFAULT 0,
  `receipt_view` tinyint(4) NOT NULL DEFAULT 0,
  `sb_add` tinyint(4) NOT NULL DEFAULT 0,
  `sb_delete` tinyint(4) NOT NULL DEFAULT 0,
  `sb_edit` tinyint(4) NOT NULL DEFAULT 0,
  `sb_print` tinyint(4) NOT NULL DEFAULT 0,
  `sb_list_export` tinyint(4) NOT NULL DEFAULT 1,
  `sb_view` tinyint(4) NOT NULL DEFAULT 0,
  `so_add` tinyint(4) NOT NULL DEFAULT 0,
  `so_delete` tinyint(4) NOT NULL DEFAULT 0,
  `so_edit` tinyint(4) NOT NULL DEFAULT 0,
  `so_print` tinyint(4) NOT NULL DEFAULT 0,
  `so_view` tinyint(4) NOT NULL DEFAULT 0,
  `spec_add` tinyint(4) NOT NULL DEFAULT 0,
  `spec_delete` tinyint(4) NOT NULL DEFAULT 0,
  `spec_edit` tinyint(4) NOT NULL DEFAULT 0,
  `spec_view` tinyint(4) NOT NULL DEFAULT 0,
  `stock_count_add` tinyint(4) NOT NULL DEFAULT 0,
  `stock_count_delete` tinyint(4) NOT NULL DEFAULT 0,
  `stock_count_edit` tinyint(4) NOT NULL DEFAULT 0,
  `stock_count_export` tinyint(4) NOT NULL DEFAULT 0,
  `stock_statistics_view` tinyint(4) NOT NULL DEFAULT 1,
  `stock_statistics_export` tinyint(4) NOT NULL DEFAULT 1,
  `stock_count_import` tinyint(4) NOT NULL DEFAULT 0,
  `stock_count_view` tinyint(4) NOT NULL DEFAULT 0,
  `stock_transfer_add` tinyint(4) NOT NULL DEFAULT 0,
  `stock_transfer_delete` tinyint(4) NOT NULL DEFAULT 0,
  `stock_transfer_edit` tinyint(4) NOT NULL DEFAULT 0,
  `stock_transfer_print` tinyint(4) NOT NULL DEFAULT 0,
  `stock_transfer_view` tinyint(4) NOT NULL DEFAULT 0,
  `supplier_add` tinyint(4) NOT NULL DEFAULT 0,
  `supplier_delete` tinyint(4) NOT NULL DEFAULT 0,
  `supplier_edit` tinyint(4) NOT NULL DEFAULT 0,
  `supplier_import` tinyint(4) NOT NULL DEFAULT 0,
  `supplier_statement_export` tinyint(4) NOT NULL DEFAULT 0,
  `supplier_statement_view` tinyint(4) NOT NULL DEFAULT 0,
  `supplier_view` tinyint(4) NOT NULL DEFAULT 0,
  `sys_para_edit` tinyint(4) NOT NULL DEFAULT 0,
  `sys_para_view` tinyint(4) NOT NULL DEFAULT 0,
  `user_add` tinyint(4) NOT NULL DEFAULT 0,
  `user_delete` tinyint(4) NOT NULL DEFAULT 0,
  `user_edit` tinyint(4) NOT NULL DEFAULT 0,
  `user_view` tinyint(4) NOT NULL DEFAULT 0,
  `view_cost` tinyint(4) NOT NULL DEFAULT 0,
  `view_profit` tinyint(4) NOT NULL DEFAULT 0,
  `warehouse_add` tinyint(4) NOT NULL DEFAULT 0,
  `warehouse_delete` tinyint(4) NOT NULL DEFAULT 0,
  `warehouse_edit` tinyint(4) NOT NULL DEFAULT 0,
  `warehouse_view` tinyint(4) NOT NULL DEFAULT 0,
  `email` varchar(254) DEFAULT NULL,
  `remark` varchar(1000) DEFAULT NULL,
  `is_buyer` tinyint(4) NOT NULL DEFAULT 0,
  `is_sales_man` tinyint(4) NOT NULL DEFAULT 0,
  `internal_stockin_view` tinyint(4) NOT NULL DEFAULT 1,
  `internal_stockin_add` tinyint(4) NOT NULL DEFAULT 1,
  `internal_stockin_edit` tinyint(4) NOT NULL DEFAULT 0,
  `internal_stockin_delete` tinyint(4) NOT NULL DEFAULT 0,
  `internal_stockin_print` tinyint(4) NOT NULL DEFAULT 1,
  `internal_stockout_view` tinyint(4) NOT NULL DEFAULT 1,
  `internal_stockout_add` tinyint(4) NOT NULL DEFAULT 1,
  `internal_stockout_edit` tinyint(4) NOT NULL DEFAULT 0,
  `internal_stockout_delete` tinyint(4) NOT NULL DEFAULT 0,
  `internal_stockout_print` tinyint(4) NOT NULL DEFAULT 1,
  `company_info_view` tinyint(4) NOT NULL DEFAULT 1,
  `company_info_edit` tinyint(4) NOT NULL DEFAULT 0,
  `voucher_start_letters_view` tinyint(4) NOT NULL DEFAULT 1,
  `voucher_start_letters_edit` tinyint(4) NOT NULL DEFAULT 0,
  `sales_statistics_by_goods_view` tinyint(4) NOT NULL DEFAULT 0,
  `sales_statistics_by_goods_export` tinyint(4) NOT NULL DEFAULT 0,
  `sales_performance_view` tinyint(4) NOT NULL DEFAULT 0,
  `sales_performance_export` tinyint(4) NOT NULL DEFAULT 0,
  `running_account_view` tinyint(4) NOT NULL DEFAULT 0,
  `running_account_export` tinyint(4) NOT NULL DEFAULT 0,
  `purchase_adviser_view` tinyint(4) NOT NULL DEFAULT 1,
  `purchase_adviser_edit` tinyint(4) NOT NULL DEFAULT 0,
  `sq_view` tinyint(4) NOT NULL DEFAULT 1,
  `sq_add` tinyint(4) NOT NULL DEFAULT 1,
  `sq_edit` tinyint(4) NOT NULL DEFAULT 1,
  `sq_delete` tinyint(4) NOT NULL DEFAULT 0,
  `sq_print` tinyint(4) NOT NULL DEFAULT 1,
  `sq_list_export` tinyint(4) NOT NULL DEFAULT 1,
  `ep_view` int(11) NOT NULL DEFAULT 1,
  `ep_edit` int(11) NOT NULL DEFAULT 0,
  `ep_delete` int(11) NOT NULL DEFAULT 0,
  `ep_export` int(11) NOT NULL DEFAULT 0,
  `sa_view` tinyint(4) NOT NULL DEFAULT 1,
  `sa_add` tinyint(4) NOT NULL DEFAULT 0,
  `sa_edit` tinyint(4) NOT NULL DEFAULT 0,
  `sa_delete` tinyint(4) NOT NULL DEFAULT 0,
  `stock_in_out_summary_report_view` tinyint(4) NOT NULL DEFAULT 1,
  `stock_in_out_summary_report_export` tinyint(4) NOT NULL DEFAULT 1,
  `batch_no_list_view` tinyint(4) NOT NULL DEFAULT 1,
  `batch_no_list_export` tinyint(4) NOT NULL DEFAULT 1,
  `employee_view` tinyint(4) NOT NULL DEFAULT 1,
  `employee_add` tinyint(4) NOT NULL DEFAULT 0,
  `employee_edit` tinyint(4) NOT NULL DEFAULT 0,
  `employee_delete` tinyint(4) NOT NULL DEFAULT 0,
  `route_view` tinyint(3) unsigned NOT NULL DEFAULT 1,
  `route_add` tinyint(3) unsigned NOT NULL DEFAULT 0,
  `route_edit` tinyint(3) unsigned NOT NULL DEFAULT 0,
  `route_delete` tinyint(3) unsigned NOT NULL DEFAULT 0,
  `picking_view` tinyint(3) unsigned NOT NULL DEFAULT 1,
  `picking_print` tinyint(3) unsigned NOT NULL DEFAULT 1,
  `receive_money_in_batch` tinyint(4) NOT NULL DEFAULT 1,
  `allow_below_limit_price_sales` tinyint(4) NOT NULL DEFAULT 0,
  `payment_terms_view` tinyint(4) NOT NULL DEFAULT 1,
  `payment_terms_add` tinyint(4) NOT NULL DEFAULT 0,
  `payment_terms_edit` tinyint(4) NOT NULL DEFAULT 0,
  `payment_terms_delete` tinyint(4) NOT NULL DEFAULT 0,
  `unit_view` tinyint(4) NOT NULL DEFAULT 1,
  `unit_add` tinyint(4) NOT NULL DEFAULT 1,
  `unit_edit` tinyint(4) NOT NULL DEFAULT 0,
  `unit_delete` tinyint(4) NOT NULL DEFAULT 0,
  `ex_rate_edit` tinyint(4) NOT NULL DEFAULT 1,
  `currency_view` tinyint(4) NOT NULL DEFAULT 1,
  `currency_add` tinyint(4) NOT NULL DEFAULT 0,
  `currency_edit` tinyint(4) NOT NULL DEFAULT 0,
  `currency_delete` tinyint(4) NOT NULL DEFAULT 0,
  `sales_details_view` tinyint(4) NOT NULL DEFAULT 1,
  `sales_details_export` tinyint(4) NOT NULL DEFAULT 1,
  `can_recalculate_cost` tinyint(4) NOT NULL DEFAULT 0,
  `so_follow_up_view` tinyint(4) NOT NULL DEFAULT 1,
  `so_follow_up_export` tinyint(4) NOT NULL DEFAULT 1,
  `edit_sales_prices` tinyint(4) NOT NULL DEFAULT 1,
  `so_summary_view` tinyint(4) NOT NULL DEFAULT 1,
  `sq_summary_view` tinyint(4) NOT NULL DEFAULT 1,
  `sb_summary_view` tinyint(4) NOT NULL DEFAULT 1,
  `delivery_methods_view` tinyint(4) NOT NULL DEFAULT 1,
  `delivery_methods_add` tinyint(4) NOT NULL DEFAULT 1,
  `delivery_methods_edit` tinyint(4) NOT NULL DEFAULT 0,
  `delivery_methods_delete` tinyint(4) NOT NULL DEFAULT 0,
  `delivery_status_view` tinyint(4) NOT NULL DEFAULT 1,
  `delivery_status_add` tinyint(4) NOT NULL DEFAULT 0,
  `delivery_status_edit` tinyint(4) NOT NULL DEFAULT 0,
  `delivery_status_delete` tinyint(4) NOT NULL DEFAULT 0,
  `barcode_auto_gen` tinyint(4) NOT NULL DEFAULT 1,
  `barcode_print` tinyint(4) NOT NULL DEFAULT 1,
  `goods_modify_in_batch` tinyint(4) NOT NULL DEFAULT 1,
  `so_list_export` tinyint(4) NOT NULL DEFAULT 1,
  PRIMARY KEY (`user_id`),
  KEY `owner_id` (`owner_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `voucher_no` (
  `row_id` int(11) NOT NULL AUTO_INCREMENT,
  `created_datetime` datetime NOT NULL DEFAULT current_timestamp(),
  `max_no` int(11) NOT NULL DEFAULT 0,
  `owner_id` int(11) NOT NULL,
  `user_id` int(11) NOT NULL DEFAULT -1,
  `voucher_type_id` int(11) NOT NULL DEFAULT -1,
  `year_of_voucher` varchar(4) NOT NULL,
  PRIMARY KEY (`row_id`),
  KEY `owner_id` (`owner_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `voucher_no_counter` (
  `voucher_type_id` int(10) unsigned NOT NULL,
  `owner_id` int(10) unsigned NOT NULL,
  `year_of_voucher` varchar(4) NOT NULL,
  `current_no` int(11) NOT NULL,
  PRIMARY KEY (`voucher_type_id`,`owner_id`,`year_of_voucher`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `voucher_no_start_letter` (
  `expense` varchar(5) NOT NULL DEFAULT '',
  `income` varchar(5) NOT NULL DEFAULT '',
  `owner_id` int(11) NOT NULL,
  `payment_bill` varchar(5) NOT NULL DEFAULT 'PV' COMMENT '付款单',
  `pi` varchar(5) NOT NULL DEFAULT 'PR' COMMENT '采购入库单',
  `pi_return` varchar(5) NOT NULL DEFAULT 'RT' COMMENT '采购退货单',
  `po` varchar(5) NOT NULL DEFAULT '',
  `receipt` varchar(5) NOT NULL DEFAULT 'RCPT' COMMENT '收款单',
  `sale_bill` varchar(5) NOT NULL DEFAULT '',
  `sale_bill_return` varchar(5) NOT NULL DEFAULT '',
  `invoice` varchar(5) NOT NULL DEFAULT 'INV',
  `sale_order` varchar(5) NOT NULL DEFAULT '',
  `goods_transfer` varchar(5) NOT NULL DEFAULT 'IT' COMMENT '调拨单',
  `stock_count` varchar(5) NOT NULL DEFAULT 'IA' COMMENT '盘点单',
  `internal_stockin` varchar(5) NOT NULL DEFAULT 'IGR' COMMENT '内部入库单',
  `internal_stockout` varchar(5) NOT NULL DEFAULT 'IGI' COMMENT '内部出库单',
  `is_included_time` tinyint(4) NOT NULL DEFAULT 0,
  `sq` varchar(5) NOT NULL DEFAULT 'BJD',
  `number_of_digits_for_the_year` tinyint(4) NOT NULL DEFAULT 2,
  `include_month_and_day` tinyint(4) NOT NULL DEFAULT 0,
  `include_separator_sign` tinyint(4) NOT NULL DEFAULT 0,
  `separator_sign` varchar(5) NOT NULL DEFAULT '',
  `min_num_of_digits_for_sn` tinyint(4) NOT NULL DEFAULT 4,
  PRIMARY KEY (`owner_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `warehouse` (
  `warehouse_id` int(11) NOT NULL AUTO_INCREMENT,
  `address` varchar(1000) DEFAULT NULL,
  `contact` varchar(100) DEFAULT NULL,
  `is_reserved` tinyint(4) NOT NULL DEFAULT 0,
  `is_valid` tinyint(4) NOT NULL DEFAULT 1,
  `owner_id` int(11) NOT NULL,
  `remark` varchar(1000) DEFAULT NULL,
  `tel` varchar(100) DEFAULT NULL,
  `warehouse_name` varchar(100) DEFAULT NULL,
  PRIMARY KEY (`warehouse_id`),
  KEY `owner_id` (`owner_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE `warehouse_pic` (
  `warehouse_id` int(11) NOT NULL,
  `owner_id` int(11) NOT NULL,
  `small_pic` mediumblob DEFAULT NULL,
  `big_pic` mediumblob DEFAULT NULL,
  PRIMARY KEY (`warehouse_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

-- db_version 133: UpdateDBStructure has nothing to upgrade.
INSERT INTO `db_version` (`owner_id`, `version_no`, `modified_datetime`) VALUES (-1,133,NOW());
INSERT INTO `invoice_type` (`owner_id`, `id`, `note`) VALUES (-1,1,'普通发票');
INSERT INTO `invoice_type` (`owner_id`, `id`, `note`) VALUES (-1,2,'专用发票');
INSERT INTO `sq_status` (`owner_id`, `status_id`, `status_name`, `Color`) VALUES (-1,0,'报价中','Black');
INSERT INTO `sq_status` (`owner_id`, `status_id`, `status_name`, `Color`) VALUES (-1,1,'已成交','Green');
INSERT INTO `sq_status` (`owner_id`, `status_id`, `status_name`, `Color`) VALUES (-1,10,'已取消','Red');
-- The business fields of sysFun.cboLoadField, in its order; "other" keeps id 0, which an auto-increment column takes only in this mode.
SET @OLD_SQL_MODE=@@SQL_MODE, SQL_MODE=CONCAT(@@SQL_MODE,',NO_AUTO_VALUE_ON_ZERO');
INSERT INTO `field` (`field_id`, `field_name`, `sort_id`) VALUES (1,'电子电器',1);
INSERT INTO `field` (`field_id`, `field_name`, `sort_id`) VALUES (2,'服装鞋帽',2);
INSERT INTO `field` (`field_id`, `field_name`, `sort_id`) VALUES (3,'食品饮料',3);
INSERT INTO `field` (`field_id`, `field_name`, `sort_id`) VALUES (4,'五金工具',4);
INSERT INTO `field` (`field_id`, `field_name`, `sort_id`) VALUES (5,'汽车配件',5);
INSERT INTO `field` (`field_id`, `field_name`, `sort_id`) VALUES (6,'化工原料',6);
INSERT INTO `field` (`field_id`, `field_name`, `sort_id`) VALUES (7,'家具建材',7);
INSERT INTO `field` (`field_id`, `field_name`, `sort_id`) VALUES (8,'医药器械',8);
INSERT INTO `field` (`field_id`, `field_name`, `sort_id`) VALUES (9,'办公文具',9);
INSERT INTO `field` (`field_id`, `field_name`, `sort_id`) VALUES (10,'农业',10);
INSERT INTO `field` (`field_id`, `field_name`, `sort_id`) VALUES (0,'其他',11);
SET SQL_MODE=@OLD_SQL_MODE;
INSERT INTO `rows_each_page` (`id`, `rows`, `owner_id`, `rows_of_show`) VALUES (1,500,-1,500);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (1,-1,'USD','$','US Dollar',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (2,-1,'CNY','¥','Chinese Yuan Renminbi',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (3,-1,'IDR','Rp','Indonesia Rupiah',1);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (4,-1,'HKD','$','Kong Kong Dollar',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (5,-1,'MOP','$','Macanese Pataca',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (6,-1,'PHP','₱','Philippine Peso',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (7,-1,'CAD','$','Canadian Dollar',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (8,-1,'EUR','€','Euro',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (9,-1,'AED','د.إ','Emirati Dirham',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (10,-1,'FJD','$','Fiji Dollar',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (11,-1,'INR','₹','Indian Rupee',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (12,-1,'NGN','₦','Nigeria Naira',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (13,-1,'JPY','¥','Japanese Yen',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (14,-1,'GBP','£','Pound Sterling',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (15,-1,'AUD','$','Australian Dollar',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (16,-1,'NZD','$','New Zealand Dollar',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (17,-1,'SGD','S$','Singapore Dollar',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (18,-1,'MYR','RM','Malaysian Ringgit ',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (19,-1,'MMK','Ks','Myanmar Kyat ',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (20,-1,'VND','₫','Vietnamese Dong',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (21,-1,'PKR','Rs','Pakistani Rupee',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (22,-1,'BDT','৳','Bangladeshi Taka',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (23,-1,'SBD','$','Solomon Islander Dollar ',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (24,-1,'SRD','$','Surinamese Dollar',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (25,-1,'SAR','﷼','Saudi Arabian Riyal',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (26,-1,'IQD','ع.د','Iraqi Dinar',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (27,-1,'MUR','₨','Mauritian Rupee ',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (28,-1,'ZWL','$','Zimbabwean Dollar ',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (29,-1,'SCR','₨','Seychellois Rupee',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (30,-1,'CHF','Fr.','Swiss Franc',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (31,-1,'ZAR','R','South African Rand',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (32,-1,'SEK','Kr','Swedish Krona',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (33,-1,'NOK','kr','Norwegian Krone',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (34,-1,'PLN','zł','Polish Zloty',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (35,-1,'DKK','kr','Danish Krone',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (36,-1,'RUB','₽','Russian Ruble',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (37,-1,'TRY','₺','Turkish Lira',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (38,-1,'AFN','؋','Afghan Afghani',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (39,-1,'DZD','د.ج','Algerian Dinar',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (40,-1,'ARS','$','Argentine Peso',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (41,-1,'AWG','ƒ','Aruban Florin',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (42,-1,'AZN','₼','Azerbaijani Manat',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (43,-1,'BSD','$','Bahamian Dollar',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (44,-1,'BHD','.د.ب','Baharaini Dinar',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (45,-1,'BBD','$','Barbadian Dollar',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (46,-1,'BYN','Br','Belarusian Ruble',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (47,-1,'BZD','$','Belize Dollar',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (54,-1,'BMD','$','Bermudian Dollar',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (55,-1,'BTN','Nu.','Bhutanese Ngultrum',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (56,-1,'BTC',NULL,'Bitcoin',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (57,-1,'BCH',NULL,'Bitcoin Cash',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (58,-1,'VES','Bs.','Bolívar Soberano',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (59,-1,'BOB','Bs.','Bolivian Boliviano',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (60,-1,'BAM','KM','Bosnian Convertible Marka',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (61,-1,'BWP','P','Botswana Pula',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (62,-1,'BRL','R$','Brazilian Real',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (63,-1,'BND','$','Brunei Dollar',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (64,-1,'BGN','лв.','Bulgarian Lev',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (65,-1,'BIF','Fr','Burundian Franc',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (66,-1,'KHR','៛','Cambodian Riel',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (67,-1,'CVE','$','Cape Verdean Escudo',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (68,-1,'KYD','$','Cayman Islands Dollar',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (69,-1,'XAF','Fr','Central African CFA Franc',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (70,-1,'CLP','$','Chilean Peso',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (71,-1,'COP','$','Colombian Peso',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (85,-1,'KMF','Fr','Comorian Franc',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (86,-1,'CDF','Fr','Congolese Franc',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (87,-1,'CRC','₡','Costa Rican Colón',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (88,-1,'HRK','kn','Croatian Kuna',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (89,-1,'CUP','$','Cuban Peso',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (90,-1,'CZK','Kč','Czech Koruna',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (91,-1,'DJF','Fr','Djiboutian Franc',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (92,-1,'STN','Db','Dobra',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (93,-1,'DOP','$','Dominican Peso',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (94,-1,'XCD','$','East Caribbean Dollar',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (95,-1,'ECS',NULL,'Ecuador Sucre',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (96,-1,'EGP','ج.م','Egyptian Pound',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (100,-1,'EEK',NULL,'Estonian Kroon',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (101,-1,'ETH',NULL,'Ethereum',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (102,-1,'ETB','Br','Ethiopian Birr',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (103,-1,'FKP','£','Falkland Islands (Malvinas) Pound',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (104,-1,'XPF','₣','French Pacific Franc',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (105,-1,'GMD','D','Gambian Dalasi',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (106,-1,'GEL','₾','Georgian Lari',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (107,-1,'GHS','₵','Ghana Cedi',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (108,-1,'GIP','£','Gibraltar Pound',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (109,-1,'GTQ','Q','Guatemalan Quetzal',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (119,-1,'GNF','Fr','Guinean Franc',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (120,-1,'GYD','$','Guyana Dollar',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (121,-1,'HTG','G','Haitian Gourde',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (122,-1,'HNL','L','Honduran Lempira',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (123,-1,'HUF','Ft','Hungarian Forint',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (124,-1,'ISK','kr','Icelandic Krona',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (125,-1,'IRR','﷼','Iranian Rial',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (126,-1,'JMD','$','Jamaican Dollar',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (127,-1,'JOD','د.ا','Jordanian Dinar',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (128,-1,'KZT','₸','Kazakhstani Tenge',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (129,-1,'KES','Sh','Kenyan Shilling',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (130,-1,'KPW','₩','Korea (North) Won',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (131,-1,'KWD','د.ك','Kuwaiti Dinar',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (132,-1,'AOA','Kz','Kwanza',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (133,-1,'KGS','с','Kyrgyzstani Som',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (134,-1,'LAK','₭','Lao Kip',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (135,-1,'LVL',NULL,'Latvian Lats',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (136,-1,'LBP','ل.ل','Lebanese Pound',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (137,-1,'LSL','L','Lesotho Loti',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (138,-1,'LRD','$','Liberian Dollar',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (139,-1,'LYD','ل.د','Libyan Dinar',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (140,-1,'LTC',NULL,'Litecoin',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (165,-1,'MKD','ден','Macedonian Denar',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (166,-1,'MGA','Ar','Malagasy Ariary',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (167,-1,'MWK','MK','Malawian Kwacha',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (168,-1,'MVR','.ރ','Maldivian Rufiyaa',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (169,-1,'MRO',NULL,'Mauritanian Ouguiya',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (170,-1,'MXN','$','Mexican Peso',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (171,-1,'MDL','L','Moldovan Leu',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (172,-1,'MNT','₮','Mongolia Tughrik',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (173,-1,'MAD','د.م.','Moroccan Dirham',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (174,-1,'MZN','MT','Mozambican Metical',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (175,-1,'ERN','Nfk','Nakfa',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (176,-1,'NAD','$','Namibian Dollar',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (177,-1,'NPR','रू','Nepalese Rupee',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (178,-1,'ANG','ƒ','Netherlands Antilles Guilder',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (179,-1,'ILS','₪','New Israeli Sheqel',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (182,-1,'NIO','C$','Nicaraguan Córdoba',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (187,-1,'OMR','ر.ع.','Omani Rial',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (188,-1,'MRU','UM','Ouguiya',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (189,-1,'TOP','T$','Pa’anga',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (197,-1,'PAB','B/.','Panamanian Balboa',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (198,-1,'PGK','K','Papua New Guinean Kina',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (199,-1,'PYG','₲','Paraguayan Guaraní',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (200,-1,'PEN','S/.','Peruvian Nuevo Sol',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (201,-1,'QAR','ر.ق','Qatari Rial',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (202,-1,'RON','lei','Romanian Leu',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (208,-1,'RWF','Fr','Rwandan Franc',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (209,-1,'SHP','£','Saint Helena Pound',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (210,-1,'SVC',NULL,'Salvadoran Colon',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (211,-1,'STD',NULL,'Sao Tomean Dobra',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (215,-1,'RSD','дин.','Serbian Dinar',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (216,-1,'SLL','Le','Sierra Leonean Leone',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (217,-1,'SOS','Sh','Somali Shilling',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (218,-1,'TJS','ЅМ','Somoni',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (224,-1,'KRW','₩','South Korean Won',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (225,-1,'SSP','£','South Sudanese Pound',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (226,-1,'LKR','ரூ','Sri Lankan Rupee',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (227,-1,'SDG','ج.س.','Sudanese Pound',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (230,-1,'SZL','L','Swazi Lilangeni',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (231,-1,'SYP','ل.س','Syrian Pound',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (232,-1,'TWD','$','Taiwan Dollar',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (233,-1,'WST','T','Tala',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (234,-1,'TZS','Sh','Tanzanian Shilling',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (239,-1,'THB','฿','Thai Baht',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (240,-1,'TTD','$','Trinidad and Tobago Dollar',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (241,-1,'TND','د.ت','Tunisian Dinar',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (242,-1,'TMT','m','Turkmenistan Manat',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (243,-1,'UGX','Sh','Ugandan Shilling',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (244,-1,'UAH','₴','Ukrainian Hryvnia',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (245,-1,'CLF',NULL,'Unidad de Fomento',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (246,-1,'UYU','$','Uruguayan Peso',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (247,-1,'UZS','so m','Uzbekistani Som',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (248,-1,'VUV','Vt','Vanuatu Vatu',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (249,-1,'VEF',NULL,'Venezuelan Bolívar',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (250,-1,'XOF','Fr','West African CFA Franc',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (251,-1,'YER','﷼','Yemeni Rial',0);
INSERT INTO `common_currency` (`row_id`, `owner_id`, `currency_code`, `currency_symbol`, `currency_name`, `format_id`) VALUES (252,-1,'ZMW','ZK','Zambian Kwacha',0);
